/// <summary>
/// An empty attribute type with no fields, properties or logic.
/// </summary>
public class ReadOnlyAttribute : System.Attribute { }
