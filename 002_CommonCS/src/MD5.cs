using System.Collections.Generic;

class NameIndex {
    /// <summary>
    /// Never assigned in this library, so it stays null until a caller sets it.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string,int> Indices;
}
/// <summary>
/// Four 32-bit unsigned words, named A to D.
/// </summary>
struct ABCDStruct
{
  public uint A;
  public uint B;
  public uint C;
  public uint D;
}
