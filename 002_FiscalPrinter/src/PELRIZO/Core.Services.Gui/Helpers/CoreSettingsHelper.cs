using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Gui.Helpers
{
    public class CoreSettingsHelper
    {
    }
}
