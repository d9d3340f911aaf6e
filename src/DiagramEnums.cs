namespace CoilWoundDiagrams
{
    /// <summary>
    /// Bundle counts, cast to int and compared with Exchanger.NumberOfBundles.
    /// </summary>
    public enum CWBundleType { One = 1, Two = 2, Three = 3 }

    /// <summary>
    /// Rotation of a dimension label.
    /// </summary>
    public enum DiagramTextRotate { Zero, Ninety, OneHundredEighty, TwoHundredSeventy }
}
