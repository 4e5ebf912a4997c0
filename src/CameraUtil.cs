/*
 * Turns a board game situation into a camera state name under BoardGame/Animals/ and hands it,
 * with duration and offset, to ICamera.ChangeState.
 */
using Cysharp.Threading.Tasks;
using HeavisideCreations.Graphics.Camera;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal static class CameraUtil
    {
        /// <summary>カメラの状態。Each names a camera state of the board game.</summary>
        public enum BoardGameSituation
        {
            Result,
            Monkey,
            Insect,
            Mole,
            Falcon,
        }

        /// <summary>
        /// The member's name goes into the path, so Falcon asks for BoardGame/Animals/Falcon;
        /// renaming a member changes the state asked for.
        /// </summary>
        public static UniTask ChangeCameraState(ICamera camera, BoardGameSituation situation, float seconds, Vector3 offset)
        {
            return camera.ChangeState($"BoardGame/Animals/{situation}", seconds, offset);
        }
    }
}
