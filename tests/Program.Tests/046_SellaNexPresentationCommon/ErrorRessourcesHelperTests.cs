/*
 * Tests how ErrorRessourcesHelper looks up titles and messages for result codes. Covered cases:
 * text for a code; text for one application that takes precedence over shared text; placeholders
 * filled in order from extra arguments; "Error: " plus the code name for a code with no text; and
 * an empty message for a null code.
 */
using SellaNex.Licensing;
using SellaNex.Presentation.Common.Helpers;
using Xunit;

namespace Program.Tests
{
    public class ErrorRessourcesHelperTests
    {
        [Fact]
        public void LicenceCode_GetsItsTitleAndMessage()
        {
            Assert.Equal("Invalid license", ErrorRessourcesHelper.GetTitle(LicenseCheckCodes.Error_107, ErrorRessourcesHelper.ApplicationEnum.Player));
            // The message quotes the code's number, 107 here.
            Assert.Contains("encountered error 107", ErrorRessourcesHelper.GetMessage(LicenseCheckCodes.Error_107, ErrorRessourcesHelper.ApplicationEnum.Player));
        }

        [Fact]
        public void ApplicationText_OverridesTheSharedOne()
        {
            // Error_210 (activation failure) has a shared title and one title per application
            Assert.Equal("Unable to activate TelveFen Composer", ErrorRessourcesHelper.GetTitle(LicenseCheckCodes.Error_210, ErrorRessourcesHelper.ApplicationEnum.Composer));
            Assert.Equal("Unable to activate TelveFen Player", ErrorRessourcesHelper.GetTitle(LicenseCheckCodes.Error_210, ErrorRessourcesHelper.ApplicationEnum.Player));
            Assert.StartsWith("TelveFen Player requires activation", ErrorRessourcesHelper.GetMessage(LicenseCheckCodes.Error_210, ErrorRessourcesHelper.ApplicationEnum.Player));
        }

        [Fact]
        public void Arguments_FillThePlaceholders()
        {
            // The extra arguments fill the placeholders in order: "Pro" is the edition, and
            // "Kinect" is the asset listed on its own line.
            string message = ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.Error_705, ErrorRessourcesHelper.ApplicationEnum.Composer, "Pro", "Kinect");
            Assert.StartsWith("The Pro edition does not allow you to save the following assets:\nKinect\n", message);
        }

        [Fact]
        public void UnknownCode_GetsTheGenericText_AndNullGetsNothing()
        {
            // Error_Other has no text of its own, so both the title and the message fall back to
            // "Error: " followed by the enum member's name.
            Assert.Equal("Error: Error_Other", ErrorRessourcesHelper.GetTitle(LicenseCheckCodes.Error_Other, ErrorRessourcesHelper.ApplicationEnum.Composer));
            Assert.Equal("Error: Error_Other", ErrorRessourcesHelper.GetMessage(LicenseCheckCodes.Error_Other, ErrorRessourcesHelper.ApplicationEnum.Composer));
            // A null code gives an empty string rather than null.
            Assert.Equal(string.Empty, ErrorRessourcesHelper.GetMessage(null, ErrorRessourcesHelper.ApplicationEnum.Player));
        }
    }
}
