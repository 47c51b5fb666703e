/*
 * Reduces every value type the saving archive supports to the long, double or string writes, so a
 * backend implements only those. The formats chosen match what the loading counterpart parses.
 */
using System;

namespace AM.SaveSystem
{
    public abstract class JsonSavingArchive : SavingArchive
    {
        protected JsonSavingArchive(ArchiveVersion version, IReferenceResolver resolver = null) : base(version, resolver)
        { }

        #region Value<T>
        protected sealed override void Value(byte value)
        {
            Value((long)value);
        }

        protected sealed override void Value(ushort value)
        {
            Value((long)value);
        }

        protected sealed override void Value(uint value)
        {
            Value((long)value);
        }

        protected sealed override void Value(ulong value)
        {
            // In the default unchecked context, values above long.MaxValue wrap to negatives; for
            // example, ulong.MaxValue is written as -1, and the loader reinterprets the bits back.
            Value((long)value);
        }

        protected sealed override void Value(sbyte value)
        {
            Value((long)value);
        }

        protected sealed override void Value(short value)
        {
            Value((long)value);
        }

        protected sealed override void Value(int value)
        {
            Value((long)value);
        }

        protected sealed override void Value(float value)
        {
            Value((double)value);
        }

        protected sealed override void Value(decimal value)
        {
            // The decimal is stored as a double, so digits beyond double precision are not kept.
            Value((double)value);
        }

        protected sealed override void Value(char value)
        {
            Value(value.ToString());
        }

        protected sealed override void Value(byte[] value)
        {
            // A null array makes Convert.ToBase64String throw ArgumentNullException.
            Value(Convert.ToBase64String(value));
        }

        protected sealed override void Value(DateTime value)
        {
            // "O" is the round-trip ISO 8601 form, keeping full ticks and the Kind.
            Value(value.ToString("O"));
        }

        protected sealed override void Value(DateTimeOffset value)
        {
            Value(value.ToString("O"));
        }

        protected sealed override void Value(TimeSpan value)
        {
            // "c" is the invariant constant form, [-][d.]hh:mm:ss[.fffffff].
            Value(value.ToString("c"));
        }

        protected sealed override void Value(Guid value)
        {
            Value(value.ToString("D"));
        }
        #endregion
    }
}
