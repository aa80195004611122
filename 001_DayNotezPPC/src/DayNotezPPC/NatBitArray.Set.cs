namespace DayNotezPPC {
public partial class NatBitArray {
   // The inverse of Get: writes the low 'count' bits of value from bitOffset on, low bit first
   // within each byte. With xor the bits are XORed into the old ones instead of replacing them.
   public void Set(uint bitOffset, uint value, uint count, bool xor) {
      uint nextBit = 0x01;
      uint nextByte = (uint)(bitOffset / 8);
      uint nextMask = (uint)(1 << ((byte)bitOffset % 8));
      while (count-- > 0) {
         bool bitIsSet = (value & nextBit) != 0;
         if (xor) {
            if (bitIsSet)
               m_Data[nextByte] ^= (byte)nextMask;
         }
         else if (bitIsSet)
            m_Data[nextByte] |= (byte)nextMask;
         else
            m_Data[nextByte] &= (byte)~nextMask;
         nextBit <<= 1;
         nextMask <<= 1;
         if (nextMask > 0x080) {
            nextByte += 1;
            nextMask = 0x01;
         }
      }
   }
}
} // namespace
