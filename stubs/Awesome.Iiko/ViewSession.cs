// Stand-in for the view library Awesome.Iiko, not published: this plugin shows no view.
namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static void Initialize()
        {
        }

        public static void Shutdown()
        {
        }
    }
}
