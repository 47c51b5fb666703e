/*
 * Marker attribute that lets cloud spreading also convert orb types carrying it.
 */
using System;

public class M3_CloudConvertPermission : Attribute
{

}
