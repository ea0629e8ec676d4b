// Stand-in for Microsoft.WindowsAPICodePack.Shell (the Windows API Code Pack, not served):
// the icon reference that JumplistPresenter gives its jump-list task.
namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// An icon inside a file, named by the file's path and the icon's index.
    /// </summary>
    public struct IconReference
    {
        /// <summary>
        /// Names the icon at the index in the file.
        /// </summary>
        public IconReference(string modulePath, int resourceId)
        {
            ModulePath = modulePath;
            ResourceId = resourceId;
        }

        /// <summary>
        /// The file holding the icon.
        /// </summary>
        public string ModulePath { get; private set; }

        /// <summary>
        /// The icon's index in the file.
        /// </summary>
        public int ResourceId { get; private set; }
    }
}
