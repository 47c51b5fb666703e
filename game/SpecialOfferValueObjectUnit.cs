/*
 * Serializable unit description for a special offer value: a MetaObject subtype name, a localized
 * prefix and suffix, and a multiplier.
 */
using UnityEngine;
using AM;
using AM.LocaleSystem;
using System;

[System.Serializable]
public struct SpecialOfferValueObjectUnit{
    [TypeProperty(OnlyUserAssemblies = true, BaseType = typeof(AM.MetaSystem.MetaObject), AllowAbstract = false)]
    public string ValueObjectType;
    public LocaleString UnitTypePrefix;
    public LocaleString UnitTypeSufix;
    public float ValueMultiplier;
}
