/*
 * Creates a new T by reflection from a type name; a name that resolves to no type throws.
 */
using System;

namespace VellaTia.Common
{
    public class Factory<T>
    {
        public T Create(string typeName)
        {
            return (T)Activator.CreateInstance(Type.GetType(typeName, true));
        }
    }
}
