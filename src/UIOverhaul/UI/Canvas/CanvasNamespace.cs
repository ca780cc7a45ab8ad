// ProjectSerializer imports this namespace (using UIOverhaul.UI.Canvas); it uses no type from it.
namespace UIOverhaul.UI.Canvas
{
}
