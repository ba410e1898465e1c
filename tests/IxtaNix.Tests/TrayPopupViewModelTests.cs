using System.Runtime.Serialization;
using Xunit;

namespace IxtaNix.Tests
{
    public class TrayPopupViewModelTests
    {
        [Fact]
        public void FailedAutomaticSelectionEndsTheAutomaticState()
        {
            // The constructor needs Windows Core Audio, so the view model is made without it.
            TrayPopupViewModel viewModel = (TrayPopupViewModel)FormatterServices.GetUninitializedObject(typeof(TrayPopupViewModel));

            viewModel.SelectCaptureAutomatic(new Device { ID = "{0.0.0.00000000}.{a}", DeviceType = DeviceType.USB });

            Assert.False(viewModel.AutomaticSelection);
        }
    }
}
