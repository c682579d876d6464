// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types: values kept XOR-ed with a per-instance key, read back through implicit conversions.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// Values here are only XOR-ed with a random key, and this stub has no cheating detection,
	/// unlike the Anti-Cheat Toolkit, whose obscured types can report tampering to its
	/// ObscuredCheatingDetector.
	/// </summary>
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>
	{
		static readonly Random keys = new Random();
		int key;
		int hidden;

		ObscuredInt(int value) { key = NewKey(); hidden = value ^ key; }

		internal static int NewKey() { lock (keys) return keys.Next(1, int.MaxValue); }

		public int GetDecrypted() { return hidden ^ key; }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.GetDecrypted(); }
		public static ObscuredInt operator ++(ObscuredInt value) { return new ObscuredInt(value.GetDecrypted() + 1); }
		public static ObscuredInt operator --(ObscuredInt value) { return new ObscuredInt(value.GetDecrypted() - 1); }

		public bool Equals(ObscuredInt other) { return GetDecrypted() == other.GetDecrypted(); }
		public int CompareTo(ObscuredInt other) { return GetDecrypted().CompareTo(other.GetDecrypted()); }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
		public override string ToString() { return GetDecrypted().ToString(); }
		public string ToString(string format) { return GetDecrypted().ToString(format); }
	}

	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>
	{
		int key;
		int hidden;

		ObscuredFloat(float value) { key = ObscuredInt.NewKey(); hidden = BitConverter.SingleToInt32Bits(value) ^ key; }

		public float GetDecrypted() { return BitConverter.Int32BitsToSingle(hidden ^ key); }

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.GetDecrypted(); }

		public bool Equals(ObscuredFloat other) { return GetDecrypted().Equals(other.GetDecrypted()); }
		public int CompareTo(ObscuredFloat other) { return GetDecrypted().CompareTo(other.GetDecrypted()); }
		public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
		public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
		public override string ToString() { return GetDecrypted().ToString(); }
	}

	[Serializable]
	public sealed class ObscuredString : IEquatable<ObscuredString>
	{
		readonly char key;
		readonly char[] hidden;

		ObscuredString(string value)
		{
			key = (char)ObscuredInt.NewKey();
			hidden = value.ToCharArray();
			for (int i = 0; i < hidden.Length; i++) hidden[i] ^= key;
		}

		public string GetDecrypted()
		{
			char[] plain = (char[])hidden.Clone();
			for (int i = 0; i < plain.Length; i++) plain[i] ^= key;
			return new string(plain);
		}

		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return (object)value == null ? null : value.GetDecrypted(); }
		public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }

		public bool Equals(ObscuredString other) { return this == other; }
		public override bool Equals(object obj) { return Equals(obj as ObscuredString); }
		public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
		public override string ToString() { return GetDecrypted(); }
	}
}
