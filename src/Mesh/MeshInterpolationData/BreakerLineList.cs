/*
 * Stores breaker lines as a list and converts them to and from one space-separated text, with
 * numbers in invariant culture. The text starts with the number of lines; each line then gives its
 * index, the first point's x and y, the last point's x and y, its vertex count, and that many x y
 * pairs. ToString writes this layout and FromString reads it, appending to whatever the list
 * already holds.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Flooding.Interface.DataModule;
using System.Globalization;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    public class BreakerLineList:List<IBreakerLine>, IBreakerLineList
    {
        public void FromString(string csBreakerLineList)
	    {
            // An empty string returns without change, and so does a string with no space, so a
            // lone count such as "0" is ignored; a null string throws on Length.
            if (csBreakerLineList.Length <= 0)
                return;
            if(!csBreakerLineList.Contains(" "))
                return;

            var culture = CultureInfo.InvariantCulture;
            string []tokens =csBreakerLineList.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int idx = 0;
            // Example: "1 0 0.5 1.5 2.5 3.5 1 9 8" yields one line from (0.5, 1.5) to (2.5, 3.5)
            // with one vertex (9, 8). Too few tokens throws an IndexOutOfRangeException, and lines
            // added before that stay in the list.
            int numBreakerLine = int.Parse( tokens[idx++]);
            for (int i = 0; i < numBreakerLine; i++)
            {
                // The stored index is parsed and discarded, so indices in the text need not match
                // list positions.
                int.Parse(tokens[idx++]);
                double x1 = double.Parse(tokens[idx++], culture);
			    double y1 = double.Parse(tokens[idx++], culture);
			    double x2 = double.Parse(tokens[idx++], culture);
			    double y2 = double.Parse(tokens[idx++], culture);
			    int numOfNodes = int.Parse(tokens[idx++]);

			    BreakerLine breakerline = new BreakerLine();
			    // The line is added before its points are filled in, so a parse failure partway
			    // leaves a partly filled line in the list.
			    this.Add(breakerline);
			    breakerline.first.X = x1;
			    breakerline.first.Y = y1;
			    breakerline.last.X = x2;
			    breakerline.last.Y = y2;
			    for (int j = 0; j < numOfNodes; j++)
			    {
				    BreakerLinePoint point = new BreakerLinePoint();
                    point.X = double.Parse(tokens[idx++], culture);
				    point.Y = double.Parse(tokens[idx++], culture);
				    breakerline.verticies.Add(point);
			    }
            }
	    }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            int count = this.Count();
            sb.Append(count + " ");
            for (int i=0;i<count;i++)
            {
                // The cast throws InvalidCastException if the list holds an IBreakerLine of
                // another class.
                BreakerLine breakerline = (BreakerLine)this[i];
                var culture = CultureInfo.InvariantCulture;
                // Writes the list position as the index, which FromString skips when reading.
                sb.Append(string.Format(culture, "{0} {1} {2} ", i, breakerline.first.X, breakerline.first.Y));
                sb.Append(string.Format(culture, "{0} {1} {2} ", breakerline.last.X, breakerline.last.Y, breakerline.verticies.Count));

                for (int j = 0; j < breakerline.verticies.Count; j++)
				{
                    BreakerLinePoint point = breakerline.verticies[j];
                    sb.Append(string.Format(culture, "{0} {1} ", point.X, point.Y));
				}
                // Each formatted part already ends in a space, so this gives a double space
                // between lines; FromString drops the empty entries this creates.
                if (i != count - 1)
                {
                    sb.Append(" ");
                }
            }
            return sb.ToString();
        }

    }
}
