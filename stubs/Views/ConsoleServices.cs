// Console stand-ins for the engine services the controller resolves or is handed: the camera, the
// characters, the asset cache (a blank menu object) and the instruction view, which prints the
// MID_... string table ids as they are.
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Fensalix.Asset;
using Fensalix.Character;
using Fensalix.UI.Instruction;
using HeavisideCreations.Graphics.Camera;
using HeavisideCreations.Graphics.Locator;
using HeavisideCreations.Time;
using HeavisideCreations.UI.KeyHelp;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.ConsoleViews
{
    public sealed class ConsoleCamera : ICamera
    {
        public UniTask ChangeState(string stateName, float seconds, Vector3 offset)
        {
            Console.WriteLine($"camera -> {stateName} {offset}");
            return TimerFactory.WaitWithUnityTime(seconds, this);
        }
    }

    public sealed class ConsoleCharacterCollection : ICharacterCollection
    {
        private sealed class ConsoleCharacter : ICharacter
        {
            public ConsoleCharacter(int index)
            {
                Animator = new ConsoleAnimator(index);
            }

            public Animator Animator { get; }
        }

        private sealed class ConsoleAnimator : Animator
        {
            private readonly int m_CharacterIndex;

            public ConsoleAnimator(int characterIndex)
            {
                m_CharacterIndex = characterIndex;
            }

            public override void SetInteger(string name, int value)
            {
                base.SetInteger(name, value);
                Console.WriteLine($"character {m_CharacterIndex}: {name} = {value}");
            }
        }

        public ICharacter GetCharacterFromIndex(int index) => new ConsoleCharacter(index);
    }

    public sealed class BlankAssetCache : IAssetCache
    {
        public GameObject InstantiateMenuObject(string path, Transform parent) => new GameObject(path);
    }

    public sealed class ConsoleInstructionView : IInstructionView
    {
        private readonly ConsoleLocator m_Locator = new ConsoleLocator("instruction");

        public ILocatorBinder LocatorBinder => m_Locator;

        public void ShowDescription(string messageId) => Console.WriteLine($"help: {messageId} (at {m_Locator.Target})");

        public void ShowKeyHelpParams(params KeyHelpViewModel[] keyHelps) => Console.WriteLine($"keys: {string.Join(" | ", keyHelps.Select(keyHelp => keyHelp.Text))}");

        public void Hide() => Console.WriteLine("help hidden");
    }
}
