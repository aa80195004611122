/*
 * Decides whether the product is licensed, using serial numbers kept in the registry and a
 * time-limited evaluation whose end date is also kept there. ProductLicense.Check reads the stored
 * registration string and tests each ';'-separated serial through UserSerialNumber. It tries a
 * user-bound serial or a site serial first, then an expiring serial, and last the registry
 * evaluation period handled by EvaluationPeriod. UserSerialNumber turns a user name, an expiration
 * date or a pool sequence number into a 72-bit token plus check digits, and prints or parses it as
 * text. Check sets the flags that the ProductLicense properties report.
 */
namespace DayNotezPPC
{
   #region *** using decls. ***
   using System;
   using System.Drawing;
   using System.Collections;
   using System.Data;
   using System.Data.SqlServerCe;
   using System.Windows.Forms;
   using System.Security.Cryptography;
   using Microsoft.WindowsCE.Forms;
   using System.Text;

   #region *** Custom data, control, utility and util. objects ***
   using OpenNETCF.Win32;
   #endregion

   #endregion



   /// <summary>
   /// Collection of integers stored through CollectionBase's untyped List, so each long value is
   /// boxed as an object.
   /// </summary>
   public class IntArray : System.Collections.CollectionBase {

      public int Add(long value) { return List.Add(value); }

      /// <summary>
      /// Returns the live inner list, not a copy, so changes made through it affect the collection.
      /// </summary>
      public ArrayList GetArray() { return InnerList; }

   }


   /// <summary>
   /// Keeps an evaluation end date as a registry value under a fixed local-machine key, counted in
   /// seconds since 1970-01-01, and reports how many whole days are left.
   /// </summary>
   public class EvaluationPeriod {

      private const string m_ValueName = @"SOFTWARE\Microsoft\Windows\CurrentVersion";
      private string m_Key;
      private bool   m_IsPresent = false;
      private int    m_DaysLeft  = 0;

      /// <summary>
      /// Reads the stored end date once at construction. Any registry or parse failure is
      /// swallowed, which leaves IsPresent false and DaysLeft at 0.
      /// </summary>
      public EvaluationPeriod(string key, bool bUseString) {

         m_Key = key;

         try {
            RegistryKey Setting = Registry.LocalMachine.OpenSubKey(m_ValueName);

            if(null != Setting) {
               object Value = Setting.GetValue(m_Key);
               int Seconds = 0;

               if(null != Value) {

                  // We can store our seconds as an int or a string, so access it via whatever we put it in with
                  if(Value is string) {
                     Seconds = (int)Convert.ToInt32((string)Value);
                     m_IsPresent = true;
                  }
                  else if(Value is int) {
                     Seconds = (int)Value;
                     m_IsPresent = true;
                  }

                  if(m_IsPresent) {
                     TimeSpan ts = new System.TimeSpan(0, 0, Seconds);
                     DateTime dt1970 = new DateTime(1970, 1, 1);
                     DateTime ends = dt1970 + ts;

                     // Counts from today's midnight, not from now, and the cast truncates. An end
                     // date 10 days and 6 hours after today's midnight gives 10.25, so DaysLeft is
                     // 10.
                     ts = ends.Subtract(DateTime.Now.Date);

                     m_DaysLeft = (int)ts.TotalDays;
                  }
               }
            }
         }
         catch {}
      }

      public int DaysLeft { get {return m_DaysLeft;} }

      /// <summary>
      /// An end date earlier than a full day away gives 0 or a negative number, which counts as
      /// expired.
      /// </summary>
      public bool HasExpired { get {return DaysLeft <= 0;} }

      public bool IsPresent { get {return m_IsPresent;} }

      /// <summary>
      /// Deletes the value without throwing if it is absent. Returns true also when the key itself
      /// is missing, and false only if an exception occurred.
      /// </summary>
      public bool RemoveEval() {
         bool status = false;

         try {
            RegistryKey Setting = Registry.LocalMachine.OpenSubKey(m_ValueName);

            if(null != Setting) {
               Setting.DeleteValue(m_Key, false);
               m_IsPresent = false;
               m_DaysLeft  = 0;
            }
            status = true;
         }
         catch {}

         return status;
      }

      /// <summary>
      /// Sets the end date to now plus lengthInDays, stored as unsigned seconds since 1970.
      /// DaysLeft is set straight from the argument rather than recomputed from the stored value.
      /// </summary>
      public bool StartEval(int lengthInDays) {
         m_IsPresent = false;

         RegistryKey Setting = Registry.LocalMachine.OpenSubKey(m_ValueName, true);

         if(null != Setting) {

            TimeSpan  ts;
            DateTime dt = DateTime.Now;

              dt = dt.AddDays(lengthInDays);

            DateTime dt1970 = new DateTime(1970, 1, 1);

            ts = dt.Subtract(dt1970);

            try {
               Setting.SetValue(m_Key, (uint)ts.TotalSeconds);
               m_IsPresent = true;
               m_DaysLeft = lengthInDays;
            }
            catch {}
         }

         return m_IsPresent;
      }

   };


   public partial class ProductLicense {

      private const string m_ProductRegistry = @"SOFTWARE\";
      private const string m_RegistrationValueName = @"Registration";
      private UserSerialNumber.productId_t m_ProductId;
      private UserSerialNumber m_UserSerialNumber;
      private string m_ProductName;
      private string m_ProductRegName;
      private uint   m_EvaluationPeriod;
      private string m_EvaluationValueName;
      private bool   m_UseLocalMachine;
      private bool   m_UseStringEval;
      private string m_SerialNumber;
      private bool   m_ValidSerialNumber;
      private bool   m_ValidUserSerialNumber;
      private bool   m_LicenseChecks;
      private bool   m_IsEvaluation;
      private bool   m_EvalExpired;
      private int    m_EvalRemainingDays;
      private bool   m_ContainsMultipleLicenses;
      private bool   m_IsSiteLicense;

      /// <summary>
      /// The registry path becomes SOFTWARE\ followed by companyName, a backslash and productName.
      /// All result flags start false until Check runs.
      /// </summary>
      public ProductLicense(string productName, UserSerialNumber.productId_t productId, uint evaluationPeriod, string evaluationValueName, string companyName) {

         m_ProductName        = productName;
         m_ProductId          = productId;
         m_EvaluationPeriod   = evaluationPeriod;
         m_EvaluationValueName= evaluationValueName;
         m_UseLocalMachine    = true;      // we need to use local machine for normal PPC use
         m_UseStringEval      = false;   // we don't need to use string evals for normal PPC use
         m_ValidSerialNumber  = false;
         m_ValidUserSerialNumber=false;
         m_LicenseChecks      = false;
         m_IsEvaluation       = false;
         m_EvalExpired        = false;
         m_EvalRemainingDays  = 0;
         m_ContainsMultipleLicenses = false;

         m_ProductRegName     = m_ProductRegistry + companyName + @"\" + m_ProductName;

      }

      public bool ContainsMultipleLicenses { get { return m_ContainsMultipleLicenses; } }

      public bool EvaluationHasExpired { get { return m_EvalExpired; } }

      public int EvalRemainingDays { get { return m_EvalRemainingDays; } }

      public bool FullLicense { get { return !m_IsEvaluation && m_LicenseChecks; } }

      public bool IsEvaluationMode { get { return m_IsEvaluation; } }

      public bool IsValid { get { return m_LicenseChecks; } }

      public bool IsValidSerialNumber { get { return m_ValidSerialNumber; } }

      public UserSerialNumber.productId_t ProductId { get { return m_ProductId; } set { m_ProductId = value; } }

      public string SerialNumber { get { return m_SerialNumber; } }

      public bool UseCurrentUser { get { return m_UseLocalMachine; } set { m_UseLocalMachine = value; } }

      public bool UseStringEval { get { return m_UseStringEval; } set { m_UseStringEval = value; } }

      /// <summary>
      /// Chooses the root hive by m_UseLocalMachine and passes the stored Registration string to
      /// the full overload. A missing key or a non-string value is checked as an empty serial,
      /// which still allows the evaluation fallback.
      /// </summary>
      public bool Check(string userName, ref string matchedLicenseNumber) {
         m_ValidSerialNumber = false;
         m_ValidUserSerialNumber = false;
         m_LicenseChecks = false;
         m_IsEvaluation = false;
         m_EvalExpired = false;


         try {

            RegistryKey Settings;

            if(m_UseLocalMachine) {
               Settings = Registry.LocalMachine.OpenSubKey(m_ProductRegName);
            }
            else {
               Settings = Registry.CurrentUser.OpenSubKey(m_ProductRegName);
            }

            if(null != Settings) {
               object Val = Settings.GetValue(m_RegistrationValueName);

               if(Val is string) {
                  Check(userName, (string) Val, ref matchedLicenseNumber);
               }
               else {
                  Check(userName, string.Empty, ref matchedLicenseNumber);
               }

            }
            else {
               Check(userName, string.Empty, ref matchedLicenseNumber);
            }
         }
			catch {}

         return m_LicenseChecks;
      }

      /// <summary>
      /// Tests in order: a user-bound serial, or a site serial when SiteLicense is set; then an
      /// expiring serial; then the registry evaluation period. Every flag is reset first, and any
      /// exception, for example a null serialNumber, ends the check with false.
      /// </summary>
      public bool Check(string userName, string serialNumber, ref string matchedLicenseNumber) {
         m_ValidSerialNumber = false;
         m_ValidUserSerialNumber = false;
         m_LicenseChecks = false;
         m_IsEvaluation = false;
         m_EvalExpired = false;



			try {
				m_SerialNumber = serialNumber;
            // Any ';' counts as several licenses, even a trailing one.
            m_ContainsMultipleLicenses = m_SerialNumber.IndexOf(';') == -1 ? false : true;

				UserSerialNumber USN = GetUserSerialNumber;

				if(!SiteLicense) {

					if(USN.ContainsValid(userName, m_SerialNumber, ref matchedLicenseNumber)) {
						m_ValidSerialNumber = true;
						m_ValidUserSerialNumber = true;
						m_LicenseChecks = true;
					}	
				}
				else {
					// A site serial only needs valid check digits and is not tied to userName.
					// Because this path never sets m_ValidUserSerialNumber, the expiring-serial
					// test below still runs afterwards.
					if(USN.ContainsValid(m_SerialNumber)) {
						m_ValidSerialNumber = true;
						m_LicenseChecks = true;
					}	
				}
            

				if(!m_ValidUserSerialNumber) {
					bool isExpiration;
					DateTime expirationDate;

					if(USN.ContainsValidExpirationDate(m_SerialNumber, out isExpiration, out expirationDate)) {
						if(isExpiration) {
							if(isExpiration) {

								m_ValidSerialNumber = true;
								m_IsEvaluation = true;

								if(DateTime.Now < expirationDate) {
									// Truncated to whole days. An expiry 3.9 days ahead reports 3.
									m_EvalRemainingDays = (int)expirationDate.Subtract(DateTime.Now).TotalDays;

									m_LicenseChecks = true;
									matchedLicenseNumber = m_SerialNumber;
								}
                        else {
									m_EvalExpired = true;
								}
							}
						}
					}
				}

            // Falls back to the registry evaluation when no serial was valid or an expiring serial
            // has passed its date. A period of 0 disables this fallback.
            if(!m_ValidSerialNumber || m_EvalExpired) {

               if(m_EvaluationPeriod != 0) {

                  EvaluationPeriod Eval = new EvaluationPeriod(m_EvaluationValueName, m_UseStringEval);

                  m_IsEvaluation = true;

                  if(!Eval.IsPresent) {
                     // The first check on a device starts the evaluation, so the period counts
                     // from the first run.
                     Eval.StartEval((int) m_EvaluationPeriod);
                  }
                  m_EvalRemainingDays = Eval.DaysLeft;

                  if(!Eval.HasExpired) {
                     m_LicenseChecks = true;

                     // An evaluation period of 30 with 45 days left means the stored end date lies
                     // further ahead than a fresh start would put it.
                     if(Eval.DaysLeft > m_EvaluationPeriod && !m_UseStringEval) {
                        Eval.StartEval((int) m_EvaluationPeriod);       // reset, because they messed with the system time
                     }
                  }
                  else {
                     m_EvalExpired = true;
                  }
               }
            }

         }
			catch {}

         return m_LicenseChecks;
      }

      /// <summary>
      /// Writes the serial as-is without validating it, then removes any evaluation marker so a
      /// later evaluation starts fresh. Returns false if the product key does not already exist.
      /// </summary>
      public bool SetSerialNumber(string serialNumber) {
         RegistryKey Settings;
         bool status = false;			
 
         try {
            if(m_UseLocalMachine) {
               Settings = Registry.LocalMachine.OpenSubKey(m_ProductRegName, true);
            }
            else {
               Settings = Registry.CurrentUser.OpenSubKey(m_ProductRegName, true);
            }

            if(null != Settings) {
               Settings.SetValue(m_RegistrationValueName, serialNumber);
               status = true;

               EvaluationPeriod Eval = new EvaluationPeriod(m_EvaluationValueName, false);
               if(Eval.IsPresent) Eval.RemoveEval();
            }
         }
			catch {}

         return status;
      }

      #region *** Serial number usernaming ***

		 /// <summary>
		 /// Created lazily, and re-created when ProductId has been changed since the cached
		 /// instance was built.
		 /// </summary>
		 public UserSerialNumber GetUserSerialNumber {
			 get {
				 if((null == m_UserSerialNumber) || (m_UserSerialNumber.ProductId != m_ProductId)) {
					 m_UserSerialNumber = new UserSerialNumber(m_ProductId);
				 }

				 return m_UserSerialNumber;
			 }
		 }

       public bool SiteLicense {
           get { return m_IsSiteLicense; }
           set { m_IsSiteLicense = value; }
       }
      #endregion
   };


   public partial class UserSerialNumber {

      #region *** Constants ***
      /// <summary>
      /// Each value is also the three-digit product prefix of a serial. Expiring serials carry the
      /// id plus eExpirationSerialOffset.
      /// </summary>
      public enum productId_t {
         eUnknown = 0,
         eComet = 17,
         eProjectAtHand = 34,
         eProjectAtHandGantt = 35,
         eProjectAtHand2 = 36,
         eProjectAtHand2MSP = 37,
         eProjectAtHandPool = 38,
         eBonsai = 43,
         eBonsai3MobileSiteLic = 44,
         eBonsai3SiteLicense = 45,
         eBonsai3Mobile = 46,
         eBonsai3 = 47,
         eDayNotezPPCOnly = 52,
         eDayNotezPalmOnly = 54,
         eDayNotezPPC = 56,
         eDayNotez = 57,
         eDayNotezPool = 59,
         eDatePakPersonal = 61,
         eDatePak = 62,
         eDatePakEnterprise = 63,
         eIrdaPhone = 71,
         eExpirationSerialOffset = 500
      }
      /// <summary>
      /// A serial is 3 decimal product digits, 18 base characters and 2 check characters, 23 in all
      /// once spacing is removed. Each base or check character holds 4 bits, so the base holds 72
      /// bits.
      /// </summary>
      public const int kMinUserNameLength = 16;
      public const int kCharsInBaseSerialNumber = 18;
      public const int kCharsInProductId = 3;
      public const int kCharsInCheckDigits = 2;
      public const int kBitsPerSerialChar = 4;
      public const int kBitsInSerial = kCharsInBaseSerialNumber * kBitsPerSerialChar;
      public const int kBitsPerMove = 3;
      public const int kSkipBitsCount = 4;
      public const int kBitsPerCheckDigitSpan = 8;
      public const int kSerialCharsAvailable = 16;
      /// <summary>
      /// Alphabet of the 16 serial characters. A character's 4-bit value is its index in this
      /// string.
      /// </summary>
      private const string valueToChar = @"3S74619AW28F5MPK";
      #endregion
      #region *** Data ***
      protected _serialToken_t serialToken_t;
      private productId_t m_ProductId;
      #endregion
      #region *** Lifetime management ***
      public UserSerialNumber(productId_t productId) {
         m_ProductId = productId;
         Validate();
      }
      #endregion
      #region *** Methods ***
      public productId_t ProductId { get { return m_ProductId; } }

      /// <summary>
      /// Every ';'-separated entry must pass. An empty string, or an empty entry as in "a;;b",
      /// fails the length test in AsToken.
      /// </summary>
      public bool AllAreValid(string serialNumbers) {
         bool status = true;
         bool atEnd = false;
         int nextIndex = 0;

         while(status && !atEnd)
         {
            int delimIndex;

            if(-1 != (delimIndex = serialNumbers.IndexOf(';', nextIndex)))
            {
               status = IsValid(serialNumbers.Substring(nextIndex, delimIndex - nextIndex));
               nextIndex = delimIndex + 1;
            }
            else
            {
               status = IsValid(serialNumbers.Substring(nextIndex));
               atEnd = true;
            }
         }
         return status;
      }


      /// <summary>
      /// Stops at the first entry that matches userName. matchedNumber is overwritten only when the
      /// caller passed a non-null string.
      /// </summary>
      public bool ContainsValid(string userName, string serialNumbers, ref string matchedNumber) {
         bool status = false;
         bool atEnd = false;
         int nextIndex = 0;

         while(!status && !atEnd) {
            string serialNumber;
            int delimIndex;

            if(-1 != (delimIndex = serialNumbers.IndexOf(';', nextIndex)))
            {
               serialNumber = serialNumbers.Substring(nextIndex, delimIndex - nextIndex);
               nextIndex = delimIndex + 1;
            }
            else
            {
               serialNumber = serialNumbers.Substring(nextIndex);
               atEnd = true;
            }
            status = IsValid(userName, serialNumber);

            if(status && null != matchedNumber) { matchedNumber = serialNumber; }
         }
         return status;
      }

      public bool ContainsValid(string serialNumbers) {
         bool status = false;
         bool atEnd = false;
         int nextIndex = 0;

         while(!status && !atEnd) {
            string serialNumber;
            int delimIndex;

            if(-1 != (delimIndex = serialNumbers.IndexOf(';', nextIndex)))
            {
               serialNumber = serialNumbers.Substring(nextIndex, delimIndex - nextIndex);
               nextIndex = delimIndex + 1;
            }
            else
            {
               serialNumber = serialNumbers.Substring(nextIndex);
               atEnd = true;
            }
            status = IsValid(serialNumber);
         }
         return status;
      }

      /// <summary>
      /// Stops at the first entry that ExpirationDate accepts. The out values come from the last
      /// entry examined.
      /// </summary>
      public bool ContainsValidExpirationDate(string serialNumbers, out bool isExpiration, out System.DateTime expirationDate) {
         bool status = false;
         bool atEnd = false;
         int nextIndex = 0;

         isExpiration = false;
         expirationDate = System.DateTime.MinValue;

         while(!status && !atEnd) {
            string serialNumber;
            int delimIndex;

            if(-1 != (delimIndex = serialNumbers.IndexOf(';', nextIndex)))
            {
               serialNumber = serialNumbers.Substring(nextIndex, delimIndex - nextIndex);
               nextIndex = delimIndex + 1;
            }
            else
            {
               serialNumber = serialNumbers.Substring(nextIndex);
               atEnd = true;
            }
            status = ExpirationDate(serialNumber, out isExpiration, out expirationDate);
         }
         return status;
      }

      /// <summary>
      /// Checks only that the check digits match the base bits. The check value mixes in this
      /// instance's ProductId, while the product digits parsed from the string are not compared
      /// here.
      /// </summary>
      public bool IsValid(string serialNumber) {
         bool status = false;
         _serialToken_t givenSerialToken = new _serialToken_t();

         if(AsToken(serialNumber, givenSerialToken)) {
            status = givenSerialToken.mCheckDigitsValue == CalculateCheckDigitValue(givenSerialToken.mBaseSerialBits);
         }
         return status;
      }

      /// <summary>
      /// Rebuilds the token from userName and compares product id, base bits and check value. It
      /// tries the upper-cased name, then the upper-cased name with spaces, dots and dashes
      /// removed, then the name in its original case.
      /// </summary>
      public bool IsValid(string userName, string serialNumber) {
         bool status = false;
         _serialToken_t givenSerialToken = new _serialToken_t();

         if(AsToken(serialNumber, givenSerialToken)) {
            _serialToken_t userSerialToken = new _serialToken_t();

            CreateToken(userName, userSerialToken, true);
            status = (givenSerialToken == userSerialToken);

            // Try again if user has added any spacing after extracting user name.
            if(!status) {
               string trimmedUserName = RemoveSpacing(userName);

               CreateToken(trimmedUserName, userSerialToken, true);
               status = (givenSerialToken == userSerialToken);
            }

            // Try again in case user capitalized after entering user name.
            if(!status) {
               CreateToken(userName, userSerialToken, false);
               status = (givenSerialToken == userSerialToken); }
         }
         return status;
      }

      public string Create(string userName, string serialNumber, bool makeUpper) {
         _serialToken_t serialToken = new _serialToken_t();

         CreateToken(userName, serialToken, makeUpper);
         return FormatSerialNumber(serialToken, serialNumber);
      }

      public string Create(System.DateTime expirationDate, string serialNumber) {
         _serialToken_t serialToken = new _serialToken_t();

         CreateToken(expirationDate, serialToken);
         return FormatSerialNumber(serialToken, serialNumber);
      }

      public string Create(uint poolSequential, string serialNumber) {
         _serialToken_t serialToken = new _serialToken_t();

         CreateToken(poolSequential, serialToken);
         return FormatSerialNumber(serialToken, serialNumber);
      }

      /// <summary>
      /// Parses a serial after stripping spacing. Base and check characters are upper-cased, and a
      /// character outside the alphabet counts as 0. Convert.ToInt32 throws on non-numeric product
      /// digits.
      /// </summary>
      protected bool AsToken(string serialNumber, _serialToken_t serialToken) {
         bool status = false;
         string spacedRemoved = RemoveSpacing(serialNumber);

         if(kCharsInProductId + kCharsInBaseSerialNumber + kCharsInCheckDigits == spacedRemoved.Length) {
            string productIdString = spacedRemoved.Substring(0, kCharsInProductId);
            string checkDigitString = spacedRemoved.Substring(kCharsInProductId + kCharsInBaseSerialNumber, kCharsInCheckDigits).ToUpper();
            string baseSerialString = spacedRemoved.Substring(kCharsInProductId, kCharsInBaseSerialNumber).ToUpper();

            if(kCharsInProductId == productIdString.Length && kCharsInCheckDigits == checkDigitString.Length && kCharsInBaseSerialNumber == baseSerialString.Length)
            {
               serialToken.mProductId = (productId_t) Convert.ToInt32(productIdString);

               for(int i = 0; i < baseSerialString.Length; ++i) {
                  serialToken.mBaseSerialBits.Set((uint) i * kBitsPerSerialChar, CharToValue(baseSerialString[i]), kBitsPerSerialChar, false);
               }

               serialToken.mCheckDigitsValue = 0;

               for(int i = 0; i < checkDigitString.Length; ++i) {
                  uint nextCheckDigit = CharToValue(checkDigitString[i]);

                  // The first check character is the low nibble. Values 5 then 2 give 5 + (2 << 4)
                  // = 37.
                  serialToken.mCheckDigitsValue += nextCheckDigit << (i * kBitsPerSerialChar);
               }
               status = true;
            }
         }
         return status;
      }

      /// <summary>
      /// Starts from ProductId and XORs in each 8-bit span of the base bits, nine spans for 72
      /// bits. For a product id below 256 the result fits in the two 4-bit check characters.
      /// </summary>
      protected uint CalculateCheckDigitValue(NatBitArray baseSerialBits) {
         uint value = (uint) ProductId;

         for(uint i = 0; i < baseSerialBits.Size; i += kBitsPerCheckDigitSpan) {
            value ^= baseSerialBits.Get(i, kBitsPerCheckDigitSpan);
         }
         return value;
      }

      protected static uint CharToValue(char aChar) {
         int result = valueToChar.IndexOf(aChar);

         if(-1 == result) { return 0; }
         return (uint) result;
      }

      /// <summary>
      /// Folds the UTF-8 bytes of the name into the 72 base bits, 3 bits at a time, then computes
      /// the check value.
      /// </summary>
      protected void CreateToken(string userName, _serialToken_t serialToken, bool makeUpper) {
         System.Text.UTF8Encoding uft8Encoder = new System.Text.UTF8Encoding();

         if(makeUpper) { userName = userName.ToUpper(); }

         byte[] nameBytes = uft8Encoder.GetBytes(userName);

         // Short names are padded to 16 bytes with leading characters of a fixed string. "ab"
         // keeps its 2 bytes and takes 14 padding characters.
         if(nameBytes.Length < kMinUserNameLength) {
            byte[] largeBytes = new byte[kMinUserNameLength];

            System.Array.Copy(nameBytes, 0, largeBytes, 0, nameBytes.Length);
            uft8Encoder.GetBytes("JUNKDSUMJSOEEPODS", 0,
               kMinUserNameLength - nameBytes.Length, largeBytes,
               nameBytes.Length);
            nameBytes = largeBytes;
         }

         serialToken.mBaseSerialBits.Clear();

         NatBitArray nameBits = new NatBitArray(nameBytes, false);
         uint nameBitsIndex = 0;
         uint resultIndex = 0;
         uint resultWraps = 0;

         // A 16-byte name has 128 bits, giving 42 moves of 3 bits, since a 43rd move would need
         // 129.
         while(nameBitsIndex + (uint) kBitsPerMove <= nameBits.Size)
         {
            serialToken.mBaseSerialBits.Xor(resultIndex,
               nameBits.Get(nameBitsIndex, (uint) kBitsPerMove),
               (uint) kBitsPerMove);
            nameBitsIndex += (uint) kBitsPerMove;

            resultIndex += (uint) kBitsPerMove;

            // Each move is written 7 bits after the previous one, so positions run 0, 7, 14 and so
            // on. When Fits rejects a position, the walk restarts one bit further in (1, then 2)
            // and the XOR overlays the earlier passes.
            resultIndex += kSkipBitsCount;

            if(!serialToken.mBaseSerialBits.Fits(resultIndex, kBitsPerMove))
            {
               resultIndex = ++resultWraps;
            }
         }
         serialToken.mProductId = ProductId;
         serialToken.mCheckDigitsValue = CalculateCheckDigitValue(serialToken.mBaseSerialBits);
      }

      /// <summary>
      /// Seconds since 1970, cast to uint, go into bits 1 to 32, and their complement into bits 35
      /// to 66, inside the 72-bit base. The product id is raised by the expiration offset, so 56
      /// becomes 556.
      /// </summary>
      protected void CreateToken(System.DateTime expirationDate, _serialToken_t serialToken) {
         System.TimeSpan delta = expirationDate.Subtract(new System.DateTime(1970, 1, 1));
         uint value = (uint) delta.TotalSeconds;

         serialToken.mBaseSerialBits.Set(1, value, 32, false);
         serialToken.mBaseSerialBits.Set(35, ~value, 32, false);
         serialToken.mProductId = ProductId + (int) productId_t.eExpirationSerialOffset;
         serialToken.mCheckDigitsValue = CalculateCheckDigitValue(serialToken.mBaseSerialBits);
      }

      /// <summary>
      /// Uses the same layout as the expiration token, applied to the offset sequence number. The
      /// product id is left unchanged.
      /// </summary>
      protected void CreateToken(uint poolSequential, _serialToken_t serialToken) {
         poolSequential += 1747689239;
         serialToken.mBaseSerialBits.Set(1, poolSequential, 32, false);
         serialToken.mBaseSerialBits.Set(35, ~poolSequential, 32, false);
         serialToken.mProductId = ProductId;
         serialToken.mCheckDigitsValue = CalculateCheckDigitValue(serialToken.mBaseSerialBits);
      }

      /// <summary>
      /// Prints the product id zero-padded to three digits, so 7 becomes "007". The 18 base
      /// characters follow with a '-' after every fourth, grouped 4-4-4-4-2, and then the two check
      /// characters, low nibble first.
      /// </summary>
      protected string FormatSerialNumber(_serialToken_t serialToken, string unused) {
         System.Text.StringBuilder serialBuilder = new System.Text.StringBuilder(
               kCharsInBaseSerialNumber + kCharsInProductId + kCharsInCheckDigits + 1);

         serialBuilder.AppendFormat(null, "{0:d" + kCharsInProductId + "}",
            (int) serialToken.mProductId);

         uint breakCount = 0;

         for(uint i = 0; i < serialToken.mBaseSerialBits.Size; i += kBitsPerSerialChar) {
            serialBuilder.Append(ValueToChar(
               serialToken.mBaseSerialBits.Get(i, kBitsPerSerialChar)));

            if((++breakCount & 3) == 0) { serialBuilder.Append('-'); }
         }

         uint checkValue = serialToken.mCheckDigitsValue;

         for(uint i = 1; i <= kCharsInCheckDigits; ++i) {
            serialBuilder.Append(ValueToChar(checkValue & 0x0000000F));
            checkValue >>= 4;
         }
         return serialBuilder.ToString();
      }

      /// <summary>
      /// Removes only spaces, dots and dashes, so any other separator makes the length check in
      /// AsToken fail.
      /// </summary>
      protected static string RemoveSpacing(string serialNumber) {
         System.Text.StringBuilder serialBuilder = new System.Text.StringBuilder(serialNumber.Length);

         for(int i = 0; i < serialNumber.Length; ++i) {
            if(serialNumber[i] != ' ' && serialNumber[i] != '.' && serialNumber[i] != '-') {
               serialBuilder.Append(serialNumber[i]);
            }
         }
         return serialBuilder.ToString();
      }
      protected void Validate() {
         for(uint i = 0; i < kSerialCharsAvailable; ++i) {
         }
      }

      /// <summary>
      /// aValue must be 0 to 15. Every caller masks or reads exactly 4 bits.
      /// </summary>
      protected static char ValueToChar(uint aValue)
      {
         return valueToChar[(int) aValue];
      }
      #endregion

      #region *** nested class for managing serial number generation ***
      /// <summary>
      /// One parsed or generated serial: product id, 72 base bits and the check value. Two tokens
      /// are equal only when all three parts match.
      /// </summary>
      public class _serialToken_t {
         public productId_t mProductId;
         public NatBitArray mBaseSerialBits;
         public uint mCheckDigitsValue;

         public _serialToken_t() { mProductId = productId_t.eUnknown; mBaseSerialBits = new NatBitArray(kBitsInSerial); mCheckDigitsValue = 0; }

         public override int GetHashCode() { return base.GetHashCode(); }

         public override bool Equals(object rhs) {
            if(rhs is _serialToken_t) { return this == (_serialToken_t) rhs; }
            return base.Equals(rhs);
         }

         /// <summary>
         /// Dereferences both sides without a null test, so comparing against a null token throws.
         /// </summary>
         public static bool operator==(_serialToken_t lhs, _serialToken_t rhs) {
            bool status = lhs.mProductId == rhs.mProductId;

            status = status && lhs.mBaseSerialBits.Equals(rhs.mBaseSerialBits);

            return status && lhs.mCheckDigitsValue == rhs.mCheckDigitsValue;
         }

         public static bool operator!=(_serialToken_t lhs, _serialToken_t rhs) { return ! (lhs == rhs); }
      };
      #endregion

   };
}
