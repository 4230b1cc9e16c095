using System.Collections.Generic;

class NameIndex {
    /// <summary>
    /// This static field is never assigned in the code shown, so it stays null until some other
    /// code sets it.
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
