/*
 * Copies values between two objects by reflection: each public property of the parent is written
 * to the child's property with the same name and exactly the same type.
 */
using System.Reflection;

public class PropertyCopier<TParent, TChild> where TParent : class
                                         where TChild : class
{
    public static void Copy(TParent parent, TChild child)
    {
        // Uses the runtime types, so properties declared on derived classes count too.
        var parentProperties = parent.GetType().GetProperties();
        var childProperties = child.GetType().GetProperties();

        foreach (var parentProperty in parentProperties)
        {
            foreach (var childProperty in childProperties)
            {
                if (parentProperty.Name == childProperty.Name && parentProperty.PropertyType == childProperty.PropertyType)
                {
                    childProperty.SetValue(child, parentProperty.GetValue(parent));
                    break;
                }
            }
        }
    }
}
