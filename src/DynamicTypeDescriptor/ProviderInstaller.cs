using System;
using System.ComponentModel;

namespace DynamicTypeDescriptor
{
    /// <summary>
    /// Gives one object a type descriptor of its own, whose properties can be shown, hidden and
    /// given drop-down values while the object lives.
    /// </summary>
    public static class ProviderInstaller
    {
        public static DynamicCustomTypeDescriptor Install(object instance)
        {
            TypeDescriptionProvider parent = TypeDescriptor.GetProvider(instance);
            var descriptor = new DynamicCustomTypeDescriptor(parent.GetTypeDescriptor(instance));
            TypeDescriptor.AddProvider(new DynamicTypeDescriptionProvider(parent, descriptor), instance);
            return descriptor;
        }

        private class DynamicTypeDescriptionProvider : TypeDescriptionProvider
        {
            private readonly DynamicCustomTypeDescriptor _descriptor;

            public DynamicTypeDescriptionProvider(TypeDescriptionProvider parent, DynamicCustomTypeDescriptor descriptor)
                : base(parent)
            {
                _descriptor = descriptor;
            }

            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                return _descriptor;
            }
        }
    }
}
