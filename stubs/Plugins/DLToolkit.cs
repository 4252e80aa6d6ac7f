// Stand-in for DLToolkit.Forms.Controls: nothing of it is used; this type only makes the imported namespace exist.
namespace DLToolkit.Forms.Controls
{
    public static class FlowListView { }
}
