/*
 * Turns a flow-filter string into a flat list of token nodes, matching keywords and enum member
 * names in any case, and lists column headings: six fixed names followed by the member names of
 * both enums. A single shared instance is handed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class EnumNameCatalog
{
    private static readonly EnumNameCatalog instance = new EnumNameCatalog();

    internal static EnumNameCatalog GetInstance() => instance;

    /// <summary>
    /// Splits a flow filter into tokens: parentheses, the operators not/!, and/&amp;&amp;, or/||, the
    /// protocol and type names (any case), and values (everything else).
    /// </summary>
    internal List<BaseNode> Tokenize(string expression)
    {
        List<BaseNode> tokens = new List<BaseNode>();
        // && and || are taken whole before single parentheses or !; runs exclude spaces,
        // parentheses, !, & and |, so a lone & falls to \S and becomes a value. For example
        // "a&&(b)" gives a, &&, (, b, ).
        foreach (Match match in Regex.Matches(expression, @"&&|\|\||[()!]|[^\s()!&|]+|\S"))
        {
            string word = match.Value.ToLowerInvariant();
            if (word == "(")
                tokens.Add(new OpenGroupToken());
            else if (word == ")")
                tokens.Add(new EmptyNode());
            else if (word == "not" || word == "!")
                tokens.Add(new EmptyValue());
            else if (word == "and" || word == "&&")
                tokens.Add(new AndOperatorToken());
            else if (word == "or" || word == "||")
                tokens.Add(new OrOperatorToken());
            else if (IsName(word, out ProtocolHolder.QProtocol protocol))
            {
                ProtocolHolder holder = new ProtocolHolder();
                holder.Protocol(protocol);
                tokens.Add(holder);
            }
            else if (IsName(word, out RecordKinds.QType type))
            {
                RecordKinds kind = new RecordKinds();
                kind.Type(type);
                tokens.Add(kind);
            }
            else
                tokens.Add(new FilterValueToken(match.Value));
        }
        return tokens;
    }

    private static bool IsName<T>(string word, out T value) where T : struct
    {
        // TryParse alone also accepts numbers such as "5"; the name check turns those into values
        // instead.
        return Enum.TryParse(word, true, out value) && Enum.GetNames(typeof(T)).Any(name => name.ToLowerInvariant() == word);
    }

    internal static IEnumerable<string> GetColumnNames()
    {
        yield return "Unknown";
        yield return "Name";
        yield return "SummedVolume";
        yield return "KeyDomains";
        yield return "KeyFunctions";
        yield return "TransportProtocol";
        foreach (string name in Enum.GetNames(typeof(ProtocolHolder.QProtocol)))
            yield return name;
        foreach (string name in Enum.GetNames(typeof(RecordKinds.QType)))
            yield return name;
    }
}
