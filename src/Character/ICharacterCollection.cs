/*
 * Declares how a character and its Animator are looked up by index, and the clerk's standing
 * positions.
 */
using UnityEngine;

namespace Fensalix.Character
{
    public interface ICharacter
    {
        Animator Animator { get; }
    }

    public interface ICharacterCollection
    {
        ICharacter GetCharacterFromIndex(int index);
    }

    /// <summary>店員の立ち位置。</summary>
    public enum ClerkPosition
    {
        Right,
        TutorialRight,
    }
}
