/*
 * Reads every value type the loading archive supports by first reading one primitive through the
 * subclass (long, double or string) and then converting it. Narrow integers come from long, float
 * and decimal from double, and char, byte arrays, dates, spans and GUIDs from strings, matching
 * the formats the saving counterpart writes. Each overload is sealed, so a JSON backend supplies
 * only the bool, long, double and string reads. Any exception from the read or the conversion
 * becomes a false return, and the target is assigned only after the conversion succeeds.
 */
using System;
using System.Globalization;

namespace AM.SaveSystem
{
    public abstract class JsonLoadingArchive : LoadingArchive
    {
        protected JsonLoadingArchive(IReferenceResolver resolver = null) : base(resolver)
        { }

        protected JsonLoadingArchive(ArchiveVersion version, IReferenceResolver resolver = null) : base(version, resolver)
        { }

        #region Value<T>
        /// <summary>
        /// Convert.ToByte is checked: a stored 300 throws OverflowException, so the method returns
        /// false and leaves value as it was.
        /// </summary>
        protected sealed override bool Value(ref byte value)
        {
            try
            {
                long tmp = default(long);
                // The long read can throw when the token is not numeric; that exception, like a
                // failed conversion, is what produces false.
                Value(ref tmp);
                value = Convert.ToByte(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref ushort value)
        {
            try
            {
                long tmp = default(long);
                Value(ref tmp);
                value = Convert.ToUInt16(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref uint value)
        {
            try
            {
                long tmp = default(long);
                Value(ref tmp);
                value = Convert.ToUInt32(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref ulong value)
        {
            try
            {
                long tmp = default(long);
                Value(ref tmp);
                // Values above long.MaxValue are written as negative longs, so the bits are
                // reinterpreted unchecked to load them back.
                value = unchecked((ulong)tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref sbyte value)
        {
            try
            {
                long tmp = default(long);
                Value(ref tmp);
                // Signed narrow types are range-checked the same way; for example, -129 fails for
                // sbyte.
                value = Convert.ToSByte(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref short value)
        {
            try
            {
                long tmp = default(long);
                Value(ref tmp);
                value = Convert.ToInt16(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref int value)
        {
            try
            {
                long tmp = default(long);
                Value(ref tmp);
                value = Convert.ToInt32(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Convert.ToSingle turns a double outside float's range into infinity rather than
        /// throwing.
        /// </summary>
        protected sealed override bool Value(ref float value)
        {
            try
            {
                double tmp = default(double);
                Value(ref tmp);
                value = Convert.ToSingle(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Convert.ToDecimal throws OverflowException for NaN, infinity or values beyond decimal's
        /// range, which returns false.
        /// </summary>
        protected sealed override bool Value(ref decimal value)
        {
            try
            {
                double tmp = default(double);
                Value(ref tmp);
                value = Convert.ToDecimal(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref char value)
        {
            try
            {
                string tmp = default(string);
                Value(ref tmp);
                // Convert.ToChar(string) needs exactly one character: "ab" throws FormatException
                // and a null string throws too, and both give false.
                value = Convert.ToChar(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref byte[] value)
        {
            try
            {
                string tmp = default(string);
                Value(ref tmp);
                // Reads the Base64 text the saving side writes; invalid Base64 throws
                // FormatException.
                value = Convert.FromBase64String(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref DateTime value)
        {
            try
            {
                string tmp = default(string);
                Value(ref tmp);
                // RoundtripKind with the invariant culture reads the "O" text written on saving
                // and keeps its Kind, so a UTC time loads back as UTC.
                value = DateTime.Parse(tmp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref DateTimeOffset value)
        {
            try
            {
                string tmp = default(string);
                Value(ref tmp);
                // The offset carried in the "O" text written on saving is restored into the value.
                value = DateTimeOffset.Parse(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref TimeSpan value)
        {
            try
            {
                string tmp = default(string);
                Value(ref tmp);
                // TimeSpan.Parse accepts the constant "c" form the saving side writes, such as
                // 1.02:03:04.5000000.
                value = TimeSpan.Parse(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected sealed override bool Value(ref Guid value)
        {
            try
            {
                string tmp = default(string);
                Value(ref tmp);
                // Accepts the hyphenated "D" form written on saving, as well as the other standard
                // GUID formats.
                value = Guid.Parse(tmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
