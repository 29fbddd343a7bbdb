/*
 * Names three ways a buff can change a value: set it, add to it or multiply it. SetValue is 0.
 */
namespace Lorrevia.Logic.Buffs
{
    public enum BuffTypes
    {
        SetValue,
        Additive,
        Multiplicative
    }
}
