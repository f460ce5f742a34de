/*
 * Lets ToGatewayCommand enum members be tagged with a ToGatewayCommandTarget, and reads that tag
 * back by reflection.
 */
using System.Reflection;
using Grpc.Core;
using Grpc.Core.Interceptors;
using System;

namespace Mivatix.Utility.Model.gRPC.Utilities
{
    public class ToGatewayCommandTargetAttribute : Attribute
    {
        public ToGatewayCommandTarget Target { get; }

        public ToGatewayCommandTargetAttribute(ToGatewayCommandTarget target)
        {
            Target = target;
        }
    }

    public static class ToGatewayCommandExtension
    {
        public static ToGatewayCommandTarget GetTarget(this ToGatewayCommand value)
        {
            Type type = value.GetType();
            // A value that is not a named member gives null here and falls through to None.
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    // Only the attribute on the member's field is read; a member without one also
                    // yields None.
                    if (Attribute.GetCustomAttribute(field, typeof(ToGatewayCommandTargetAttribute))
                        is ToGatewayCommandTargetAttribute attr)
                    {
                        return attr.Target;
                    }
                }
            }
            return ToGatewayCommandTarget.None;
        }
    }
}
