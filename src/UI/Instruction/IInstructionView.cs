/*
 * Declares the on-screen instructions: a message by string-table id, key help entries, hiding, and
 * a locator binder for placing the view.
 */
using HeavisideCreations.Graphics.Locator;
using HeavisideCreations.UI.KeyHelp;

namespace Fensalix.UI.Instruction
{
    /// <summary>操作説明。Messages are string table ids (MID_...).</summary>
    public interface IInstructionView
    {
        ILocatorBinder LocatorBinder { get; }

        void ShowDescription(string messageId);

        void ShowKeyHelpParams(params KeyHelpViewModel[] keyHelps);

        void Hide();
    }
}
