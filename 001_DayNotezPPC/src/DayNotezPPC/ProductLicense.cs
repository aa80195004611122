namespace DayNotezPPC
{
   public partial class ProductLicense {

      // Day counts the registration link sends besides a real number of remaining days.
      public enum TrialLengths {
         NotALicensLockUntilNextUpdateMsg = -3,
         LicenseAlreadyRegistered = -2,
         TrialHasNowExpired = -1
      }

      // DayNotez's own licence, with the values the About box passes to the 5-argument one.
      public ProductLicense() : this("DayNotez", UserSerialNumber.productId_t.eDayNotezPPC, 30, "Size9", "Dordenex Software") {
      }
   };
}
