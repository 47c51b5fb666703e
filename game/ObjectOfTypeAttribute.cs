/*
 * Inspector attribute that stores a Type in BaseClass for a property drawer to read.
 */
using System;
using UnityEngine;

public class ObjectOfTypeAttribute : PropertyAttribute
{
    public Type BaseClass;
    
    public ObjectOfTypeAttribute(Type baseClass)
    {
        BaseClass = baseClass;
    }
}
