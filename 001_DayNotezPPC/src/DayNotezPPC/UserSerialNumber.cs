namespace DayNotezPPC
{
   public partial class UserSerialNumber {

      #region *** Methods ***
      // Decodes a dated evaluation code, the counterpart of Create(DateTime, string). It is valid
      // only if it is exactly the token CreateToken makes for the date it carries: product id +
      // eExpirationSerialOffset, the date's complement and the check digits all have to match.
      public bool ExpirationDate(string serialNumber, out bool isExpiration, out System.DateTime expirationDate) {
         bool status = false;
         _serialToken_t givenSerialToken = new _serialToken_t();

         isExpiration = false;
         expirationDate = System.DateTime.MinValue;

         if(AsToken(serialNumber, givenSerialToken)) {
            System.DateTime date = new System.DateTime(1970, 1, 1).AddSeconds(givenSerialToken.mBaseSerialBits.Get(1, 32));
            _serialToken_t dateSerialToken = new _serialToken_t();

            CreateToken(date, dateSerialToken);
            if(givenSerialToken == dateSerialToken) {
               isExpiration = true;
               expirationDate = date;
               status = true;
            }
         }
         return status;
      }
      #endregion
   };
}
