/*
 * Anything with a readable and writable object name string.
 */
using UnityEngine;

interface NameObject
{
    string ObjectName { get; set; }
}
