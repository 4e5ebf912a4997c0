using Fensalix.BoardGame.Animals.Model;
using Fensalix.Talk.Controller;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>
    /// 進行状況クラス。
    /// </summary>
    public interface ISituationController : ITalkableState
    {
        /// <summary>
        /// 最終スコアを取得します。
        /// </summary>
        ISituationScore ResultScore { get; }
    }
}
