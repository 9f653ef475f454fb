using System.Resources;

namespace Cards.Properties
{
    /// <summary>
    /// The program's texts, from AppResources.resx.
    /// </summary>
    public static class AppResources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(AppResources));
    }
}
