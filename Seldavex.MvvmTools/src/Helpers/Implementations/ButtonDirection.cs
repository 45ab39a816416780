/*
 * Two-value enum, Down and Up, describing a button direction.
 */
namespace Seldavex.MvvmTools.Helpers.Implementations;

public enum ButtonDirection { Down, Up }
