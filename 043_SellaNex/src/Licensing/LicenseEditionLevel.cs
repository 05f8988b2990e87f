/*
 * Names the edition levels as string constants and compares them. IsIncludedIn ranks FREE below
 * PRO below ENTERPRISE, Max uses it to pick the higher of two editions, and
 * GetLicenseEditionFormatted turns a level into display text.
 */
using System;

namespace SellaNex.Licensing
{
   public static class LicenseEditionLevel
   {
      public const string NA = "NA";
      public const string FREE = "FREE";
      public const string PRO = "PRO";
      public const string ENTERPRISE = "ENTERPRISE";
      public const string IPAD = "IPAD";

      public static bool IsIncludedIn(string editionLevel, string targetEditionLevel)
      {
         bool includedIn = false;
         // Only FREE, PRO and ENTERPRISE targets can include anything; NA, IPAD, null or unknown
         // targets give false.
         switch (targetEditionLevel)
         {
            case FREE:
               includedIn = editionLevel == FREE;
               break;
            case PRO:
               if (editionLevel == FREE || editionLevel == PRO) includedIn = true;
               break;
            case ENTERPRISE:
               if (editionLevel == FREE || editionLevel == PRO || editionLevel == ENTERPRISE) includedIn = true;
               break;
         }

         return includedIn;
      }
      public static string Max(string firstEdition, string secondEdition)
      {
         // Example: Max(FREE, PRO) and Max(PRO, FREE) both return PRO. For unranked levels the
         // first argument wins, so Max(IPAD, PRO) returns IPAD.
         if (IsIncludedIn(firstEdition, secondEdition))
            return secondEdition;
         return firstEdition;
      }

      public static string GetLicenseEditionFormatted(string edition)
      {
         if (string.IsNullOrWhiteSpace(edition))
            return string.Empty;

         switch (edition)
         {
            case FREE:
            case PRO:
            case ENTERPRISE:
               // Capitalises only the first letter, e.g. ENTERPRISE becomes Enterprise.
               return (edition.Substring(0, 1).ToUpperInvariant() + edition.Substring(1).ToLowerInvariant());
            case NA:
               return string.Empty;
            case IPAD:
               return "iPad";
         }

         return string.Empty;
      }
   }
}
