/*
 * Copies each property that TypeDescriptor reports for an object's type into a new ExpandoObject,
 * so the values can be read, changed or added to as members of a dynamic object.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.ComponentModel;

namespace ICQClient.Controllers
{
    //
    // http://stackoverflow.com/questions/16159142/why-is-expandoobject-not-available-when-adding-a-reference-to-systemcode
    // 
    public static class DynamicExtensions
    {
        public static dynamic ToDynamic( this object value)
        {
            IDictionary<string, object> expando =  new ExpandoObject();

            // The value must not be null, since GetType is called on it.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value.GetType()))
            {
                expando.Add(property.Name, property.GetValue(value));
            }

            return expando as ExpandoObject ;
        }
    }
}
