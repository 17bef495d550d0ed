/*
 * A DynamicValue with type code 22 that holds one string, exposed through Text and the raw-value
 * accessors.
 */
using System;

internal sealed class TextNode : DynamicValue
{
    private string text;

    public TextNode() : base(22)
    {
    }

    public string Text()
    {
        return text;
    }

    public void Text(string filename)
    {
        text = filename;
    }

    public override object GetRawValue()
    {
        return Text();
    }

    public override void SetRawValue(object value)
    {
        // The value must be a string or null; any other type makes the cast throw
        // InvalidCastException.
        Text((string)value);
    }

    /// <summary>
    /// fügt die aus einer Vorlage vorhandenen Daten in den Indexeintrag ein
    /// </summary>
    /// <param name="origin">Indexeintrag als Vorlage</param>
    /// <returns>der ausgefüllte Indexeintrag</returns>
    public override DynamicValue CombineWith(DynamicValue origin)
    {
        // Copies the origin's value type and then its text into this node, which is changed in
        // place and returned. Origins with code 8 must be an ObjectValue holding a string, and
        // origins with code 22 must be a TextNode. Any other code throws
        // ArgumentOutOfRangeException.
        this.SetValueType(origin.GetValueType());
        switch (origin.GetTypeCode())
        {
            case 8:
                {
                    Text((string)((ObjectValue)origin).Value());
                    break;
                }

            case 22:
                {
                    Text(((TextNode)origin).Text());
                    break;
                }

            default:
                {
                    throw new ArgumentOutOfRangeException();
                }
        }

        return this;
    }

    public override DynamicValue Copy()
    {
        // The copy gets the same string reference and value type, but it is a separate node.
        var result = new TextNode();
        result.Text(text);
        result.SetValueType(GetValueType());

        return result;
    }
}
