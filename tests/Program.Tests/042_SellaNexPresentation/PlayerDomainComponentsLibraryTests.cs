using SellaNex.Presentation.Librairies;
using SellaNex.Presentation.ViewModel.Visuals.Contract;
using Xunit;

namespace Program.Tests
{
    public class PlayerDomainComponentsLibraryTests
    {
        // The library lets its contracts go at its release; a contract that lives on elsewhere can still be renamed.
        [Fact]
        public void AContractThatOutlivesTheLibraryCanBeRenamed()
        {
            var library = new PlayerDomainComponentsLibrary();
            var contract = new ResolvableVM { Name = "Data Tracking" };
            contract.AddReference();
            library.AddDomainComponent("Data Tracking", contract);

            library.Dispose();
            contract.Name = "Tracking";

            Assert.Equal("Tracking", contract.Name);
        }
    }
}
