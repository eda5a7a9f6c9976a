namespace brirolio.lib
{
    /// <summary>
    /// A macro registered in MacroParser: returns the text that replaces its placeholder.
    /// </summary>
    public delegate string MacroFunction();
}
