/*
 * Inspector property attribute that carries a base class type for a property drawer to read.
 */
using System;
using UnityEngine;

public class SubclassTypeAttribute : PropertyAttribute
{
    public Type BaseClass;

    public SubclassTypeAttribute(Type baseClass)
    {
        BaseClass = baseClass;
    }
}
