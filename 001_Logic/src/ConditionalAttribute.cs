/*
 * Inspector attribute that stores the name of another serialized property and the boolean value
 * paired with it, which defaults to true.
 */
using UnityEngine;

public class ConditionalAttribute : PropertyAttribute {
    public string ConditionalPropertyName;
    public bool ConditionalValue = true;

    public ConditionalAttribute( string conditionalPropertyName, bool conditionValue = true ) {
        ConditionalPropertyName = conditionalPropertyName;
        ConditionalValue = conditionValue;
    }
}
