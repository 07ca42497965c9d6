// Stand-in for RAIN's serialization attributes (RAIN.Serialization) and its Expression (RAIN.Representation).
namespace RAIN.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RAINSerializableClassAttribute : System.Attribute { }

    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class RAINNonSerializableFieldAttribute : System.Attribute { }
}

namespace RAIN.Representation
{
    /// <summary>A value a behaviour tree gives a node, kept as the text that was entered.</summary>
    [System.Serializable]
    public class Expression
    {
        public Expression() { ExpressionAsEntered = string.Empty; }
        public Expression(string expressionAsEntered) { ExpressionAsEntered = expressionAsEntered; }
        public string ExpressionAsEntered { get { return expressionAsEntered; } set { expressionAsEntered = value; } }
        [UnityEngine.SerializeField] string expressionAsEntered;
    }
}
