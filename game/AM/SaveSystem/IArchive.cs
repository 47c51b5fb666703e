/*
 * Declares the contract shared by saving and loading archives: each value is exchanged under a
 * string key through a ref parameter, so one routine can either read a variable or assign it, as
 * IsLoading reports. Version and ReferenceResolver go along with every call.
 */
using System;
using System.Collections.Generic;

namespace AM.SaveSystem
{
	public interface IArchive {
		ArchiveVersion Version {get;}
		bool IsLoading {get;}
		IReferenceResolver ReferenceResolver {get;}
		bool Serialize(string key, ref bool value);
		bool Serialize(string key, ref byte value);
		bool Serialize(string key, ref ushort value);
		bool Serialize(string key, ref uint value);
		bool Serialize(string key, ref ulong value);
		bool Serialize(string key, ref sbyte value);
		bool Serialize(string key, ref short value);
		bool Serialize(string key, ref int value);
		bool Serialize(string key, ref long value);
		bool Serialize(string key, ref float value);
		bool Serialize(string key, ref double value);
		bool Serialize(string key, ref decimal value);
		bool Serialize(string key, ref char value);
		bool Serialize(string key, ref string value);
		bool Serialize(string key, ref byte[] value);
		bool Serialize(string key, ref DateTime value);
		bool Serialize(string key, ref DateTimeOffset value);
		bool Serialize(string key, ref TimeSpan value);
		bool Serialize(string key, ref Guid value);
		bool Serialize(string key, ref object value, Type type);
		bool Serialize<T>(string key, ref T value);
		bool Serialize<T>(string key, ref T[] value);
		bool Serialize<T>(string key, ref List<T> value);
		/// <summary>
		/// In SavingArchive these write a keyed object instead of an array, and elements whose
		/// selected key is null or empty are left out.
		/// </summary>
		bool Serialize<T>(string key, ref T[] value, Func<T, string> keySelector);
		bool Serialize<T>(string key, ref List<T> value, Func<T, string> keySelector);
		bool Serialize<T>(string key, ref Dictionary<string, T> value);
	}
}
