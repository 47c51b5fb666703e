/*
 * Something that belongs to a collection type and may already be collected.
 */
using UnityEngine;

public interface ICollectable
{
    MetaCollection.CollectionType Collection { get; }
    bool Collected { get; }
}
