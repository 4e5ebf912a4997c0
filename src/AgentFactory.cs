/*
 * Builds one agent per seat. The seat equal to the user's index gets an input-driven agent wired
 * to the menu parent, views, camera offset and instructions, and every other seat gets a computer
 * agent; all computer agents share one favourite card type.
 */
using System.Collections.Generic;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using Fensalix.UI.Instruction;
using HeavisideCreations.Graphics.Camera;
using HeavisideCreations.UI;
using UniRx;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.Controller
{
    public static class AgentFactory
    {
        /// <summary>
        ///     エージェントを作る
        /// </summary>
        /// <param name="playerCount">プレイヤー数</param>
        /// <param name="userPlayerIndex">ユーザーが操作するエージェントのインデックス</param>
        public static IReadOnlyList<IAgent> CreateAgents(
            int playerCount,
            int userPlayerIndex,
            int aiFavoriteCardType,
            Transform menuParent,
            ISituationView situationView,
            Vector3 cameraOffset,
            IInstructionView instructionView)
        {
            IAgent[] result = new IAgent[playerCount];

            for (int i = 0; i < playerCount; i++)
            {
                // If userPlayerIndex lies outside 0 to playerCount-1, for example -1, no seat
                // matches and every seat is computer-controlled.
                if (i == userPlayerIndex)
                    result[i] = new UserInputAgent(i, menuParent, situationView, cameraOffset, instructionView);
                else
                    result[i] = new AIAgent(i, aiFavoriteCardType);
            }

            return result;
        }
    }
}
