// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): value wrappers that convert to and from their plain types.
using System;
using System.Globalization;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>
    {
        /// <summary>
        /// In this stub the value sits plain in memory; Anti-Cheat Toolkit's ObscuredInt and
        /// ObscuredDouble keep it encrypted with a key.
        /// </summary>
        int value;

        ObscuredInt(int value) { this.value = value; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.value; }

        public bool Equals(ObscuredInt other) { return value == other.value; }
        public int CompareTo(ObscuredInt other) { return value.CompareTo(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredInt o ? Equals(o) : obj is int i && i == value; }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public struct ObscuredDouble : IEquatable<ObscuredDouble>, IComparable<ObscuredDouble>
    {
        double value;

        ObscuredDouble(double value) { this.value = value; }

        public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
        public static implicit operator double(ObscuredDouble value) { return value.value; }

        public bool Equals(ObscuredDouble other) { return value.Equals(other.value); }
        public int CompareTo(ObscuredDouble other) { return value.CompareTo(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredDouble o ? Equals(o) : obj is double d && d.Equals(value); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
    }
}
