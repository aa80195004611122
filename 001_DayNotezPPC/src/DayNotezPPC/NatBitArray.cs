namespace DayNotezPPC {
public partial class NatBitArray {
   private uint m_Size; // in bits
   private byte[] m_Data;

   public NatBitArray(uint numberOfBits) {
      m_Size = numberOfBits;
      // For example, 13 bits need 2 bytes.
      uint nCount = (uint)((m_Size + 7) / 8); // total storage in bytes == (size + padding) / bits_per_byte
      m_Data = new byte[nCount];
      Clear();
   }

   // Build the full value directly from an existing Utf8 string
   // The terminating nul is optional
   public NatBitArray(byte[] fromUtf8String, bool includeNul) {
      m_Data = new byte[fromUtf8String.Length + (includeNul ? 1 : 0)];
      m_Size = (uint)(8 * m_Data.Length);
      Set(fromUtf8String, includeNul);
   }

   // Tell whether this range lies within the storage
   public bool Fits(uint bitOffset, uint count) {
      return (bitOffset + count <= m_Size);
   }

   public uint Get(uint bitOffset, uint count) {
      uint rv = 0;
      uint nextBit = 0x01;
      uint nextByte = (uint)(bitOffset / 8); // which byte to handle first
      // Bits are read low bit first within each byte. For example, offset 10 starts at byte 1 with
      // mask 0x04, and that bit lands in bit 0 of the result.
      uint nextMask = (uint)(1 << ((byte)bitOffset % 8));
      while (count-- > 0) {
         if ((m_Data[nextByte] & nextMask) != 0)
            rv |= nextBit;
         nextBit <<= 1;
         nextMask <<= 1;
         // Once the mask moves past 0x80, all eight bits of this byte are used, so continue at bit
         // 0 of the next byte.
         if (nextMask > 0x080) {
            nextByte += 1;
            nextMask = 0x01;
         }
      }
      return rv;
   }

   public uint Size {
      get { return m_Size; }
   }

   public override int GetHashCode() {
      return base.GetHashCode();
   }

   public override bool Equals(object rhs) {
      if (rhs is NatBitArray)
         return this == (NatBitArray)rhs;
      else
         return base.Equals(rhs);
   }
   public static bool operator ==(NatBitArray lhs, NatBitArray rhs) {
      // Equal sizes mean equal byte counts, so the loop compares every byte.
      bool rv = lhs.Size == rhs.Size;
      for (int i = 0; i < lhs.m_Data.Length && i < rhs.m_Data.Length && rv != false; ++i)
         rv = lhs.m_Data[i] == rhs.m_Data[i];
      return rv;
   }
   public static bool operator !=(NatBitArray lhs, NatBitArray rhs) {
      return !(lhs == rhs);
   }


   public void Clear() {
      for (int i = 0; i < m_Data.Length; ++i)
         m_Data[i] = 0;
   }

   // This won't UPDATE size, use CTOR for that.
   // A terminating nul lets you tell end of 'chars' from end of 'string'
   public void Set(byte[] aUtf8String, bool includeNul) {
      // m_Data must hold copyCount bytes or indexing throws. Bytes beyond copyCount keep their old
      // values.
      uint copyCount = (uint)aUtf8String.Length;
      if (includeNul)
         ++copyCount;
      for (uint loop = 0; loop < copyCount; ++loop) {
         m_Data[loop] = loop < aUtf8String.Length ? aUtf8String[loop] : (byte)0;
      }
   }

   public void Xor(uint bitOffset, uint value, uint count) {
      Set(bitOffset, value, count, true);
   }
}
} // namespace
