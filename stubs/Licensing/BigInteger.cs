// Stand-in for the licence library's BigInteger (not the real product), written from its caller in
// 018 (RSACryptoServiceProvider): unsigned big-endian bytes over System.Numerics.BigInteger.
using System;
using System.Linq;

namespace Umbraco.Licensing
{
    public class BigInteger
    {
        private readonly System.Numerics.BigInteger _value;

        private BigInteger(System.Numerics.BigInteger value)
        {
            _value = value;
        }

        /// <summary>From unsigned big-endian bytes.</summary>
        public BigInteger(byte[] data)
        {
            // System.Numerics takes little-endian two's complement: reverse and add a zero sign byte.
            _value = new System.Numerics.BigInteger(Enumerable.Reverse(data).Concat(new byte[] { 0 }).ToArray());
        }

        /// <summary>Unsigned big-endian bytes without leading zeros.</summary>
        public byte[] getBytes()
        {
            return Enumerable.Reverse(_value.ToByteArray()).SkipWhile(b => b == 0).ToArray();
        }

        public BigInteger modPow(BigInteger exp, BigInteger mod)
        {
            return new BigInteger(System.Numerics.BigInteger.ModPow(_value, exp._value, mod._value));
        }

        public static bool operator >=(BigInteger a, BigInteger b) => a._value >= b._value;

        public static bool operator <=(BigInteger a, BigInteger b) => a._value <= b._value;
    }
}
