/*
 * Checks the language chooser against a presentation that is in English and also available in
 * French. The chooser reaches the presentation through the player naming service in the locator.
 * The tests expect that choosing a language changes the presentation and raises one
 * ChangeLanguageRequested, while a change made on the presentation itself is only followed. Each
 * test gets its own presentation, chooser and list of requested codes.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.DomainComponents;
using SellaNex.Presentation.Model.Language;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator;
using Xunit;

namespace Program.Tests
{
    // Model trees are built one at a time: the tree view model base keeps unsynchronized type caches.
    [Collection("PresentationModel")]
    public class LanguageChooserTests
    {
        readonly IFWServicesLocator locator = new IFWServicesLocator();
        readonly PresentationModel presentation;
        readonly LanguageChooserDCVM chooser = new LanguageChooserDCVM();
        readonly List<string> requested = new List<string>();

        // A presentation in English that is also available in French, as the player's naming service knows it.
        public LanguageChooserTests()
        {
            presentation = new PresentationModel { ServicesLocator = locator, Name = "P1", Language = "en" };
            presentation.AvailableLanguages = new Dictionary<string, LanguageModel> { { "en", Language("en") }, { "fr", Language("fr") } };
            // The chooser finds the current presentation only through this naming service, so it
            // must be registered before the chooser is given the locator and started.
            locator.Add<IPlayerNamingService>(new PlayerNamingService(locator) { CurrentPresentationModel = presentation });
            chooser.ServicesLocator = locator;
            // Records the language code carried by each request, so the tests can tell whether the
            // chooser asked the tree to switch.
            chooser.ChangeLanguageRequested += (source, args) => requested.Add(((IFWTreeEventArgs<string>)args).Param);
        }

        /// <summary>
        /// Builds a language whose name resource has the code as its default value. The tests find
        /// a language again by reading that default value.
        /// </summary>
        LanguageModel Language(string strCode)
        {
            var name = new ResourceModel { ServicesLocator = locator };
            name.SetDefaultValue(strCode);
            return new LanguageModel { Name = name };
        }

        [Fact]
        public void ChoosingALanguageSwitchesThePresentationAndAsksTheTreeToFollow()
        {
            // Start loads the available languages and takes the presentation's language as the
            // default.
            chooser.Start();
            Assert.Equal("en", chooser.DefaultLanguage);
            Assert.Equal(2, chooser.Languages.Count);

            // Choosing French sets the chooser and the presentation to "fr" and raises exactly one
            // request, carrying "fr".
            chooser.ChangeLanguage(chooser.Languages.Single(l => (string)l.Language.DefaultValue.Data == "fr"));

            Assert.Equal("fr", chooser.CurrentLanguage);
            Assert.Equal("fr", presentation.Language);
            Assert.Equal(new[] { "fr" }, requested);
        }

        [Fact]
        public void ALanguageSetOnThePresentationIsFollowedWithoutAskingAgain()
        {
            chooser.Start();

            // A language set directly on the presentation is picked up by the chooser without
            // raising a request, since the presentation has already switched.
            presentation.Language = "fr";

            Assert.Equal("fr", chooser.CurrentLanguage);
            Assert.Empty(requested);
        }

        [Fact]
        public void StoppingReleasesTheLanguages()
        {
            chooser.Start();
            // Stop drops the language list, leaving Languages null rather than empty.
            chooser.Stop();

            Assert.Null(chooser.Languages);
        }
    }
}
