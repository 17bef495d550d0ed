/*
 * Parses a textual flow filter into a tree of FlowSet nodes and tests five-tuples against it.
 * Parse turns tokens into primitive nodes that gather protocol, record-type and value tokens,
 * joined under And, Or, Not and group nodes; the returned root is handed to the constructor.
 * ContainsItem, Matches and IsValidFilter all end in Evaluate, which walks the tree recursively
 * and checks each primitive against the flow's protocol, addresses, ports or VLAN. Malformed
 * filters surface as exceptions, some at parse time and some only when Evaluate reaches the faulty
 * primitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using PacketParser;
using PacketParser.Packets;

internal sealed class FlowFilter : IMembershipSet<FlowUtils.FiveTuple>
{
    /// <summary>
    /// Top node returned by Parse; ContainsItem allows it at most one child, the expression itself,
    /// and treats no child as match-all.
    /// </summary>
    private FlowSet root;

    public FlowFilter(FlowSet expression)
    {
        this.root = expression;
    }

    private static readonly string[] keywords = new[]
    {
        StringTable.aun(-1748550840), StringTable.aun(-1748550818), StringTable.aun(-1748537592), StringTable.aun(-1748537584)
    };

    /// <summary>
    /// Reports whether an expression both parses and evaluates without throwing. Evaluation is
    /// needed because checks such as prefix ranges, number parsing and port-capable protocols run
    /// only inside Evaluate.
    /// </summary>
    public static bool IsValidFilter(string expression)
    {
        try
        {
            FlowFilter filter = new FlowFilter(FlowFilter.Parse(expression));
            // A fixed TCP flow with the same endpoint on both sides; its fields only steer which
            // branches Evaluate visits, and And and Or nodes stop early, so branches it never
            // reaches are not evaluated here.
            IPEndPoint sourceEndPoint = new IPEndPoint(305419896L, 123);
            filter.ContainsItem(new FlowUtils.FiveTuple(sourceEndPoint, sourceEndPoint,
                IPv4Packet.RFC1700Protocols.TransmissionControlProtocol));
            return true;
        }
        catch (Exception)
        {
            // Any exception from tokenizing, parsing or evaluating counts as invalid.
            return false;
        }
    }

    /// <summary>
    /// Builds the tree top-down with tree as a cursor on the current node: primitives attach below
    /// it, operators move it up or wrap existing nodes, and group tokens push and pop it. The root
    /// selector never moves, so it is what is returned, whatever node the cursor ends on.
    /// </summary>
    public static FlowSet Parse(string expression)
    {
        FlowSet tree;
        FlowSet selector = new FlowSet(null);
        tree = selector;

        List<BaseNode> tokens = EnumNameCatalog.GetInstance().Tokenize(expression);

        // Checks only that group openers and EmptyNode tokens, which the loop treats as group
        // closers, are equally many; their order is not checked here.
        if (tokens.OfType<OpenGroupToken>().Count() != tokens.OfType<EmptyNode>().Count())
        {
            throw new Exception(StringTable.aun(-1748551001));
        }

        foreach (BaseNode token in tokens)
        {
            // Adjacent primitive tokens collect in one ParentNode, so a run such as protocol,
            // type, value forms one test; a new ParentNode opens only when the cursor is not
            // already on one.
            if (token is ProtocolHolder || token is RecordKinds || token is FilterValueToken)
            {
                ParentNode primitive;
                if (tree is ParentNode == false)
                {
                    primitive = new ParentNode(tree);
                    tree.Add(primitive);
                    tree = primitive;
                }
                else
                {
                    primitive = tree as ParentNode;
                }

                primitive.GetChildren().Add(token);
            }
            else if (token is EmptyValue)
            {
                // EmptyValue opens a NotFilterNode below the cursor, or, when the cursor already
                // is one, closes it by returning to its parent.
                if (tree is NotFilterNode)
                {
                    tree = tree.Parent();
                }
                else
                {
                    NotFilterNode not = new NotFilterNode(tree);
                    tree.Add(not);
                    tree = not;
                }
            }
            else if (token is AndOperatorToken)
            {
                // An AND at the top attaches any existing single child below the new AndFilterNode. Otherwise
                // it climbs to or wraps the nearest AndFilterNode.
                if (tree.Parent() == null)
                {
                    AndFilterNode and = new AndFilterNode(tree);
                    if (tree.ChildCount() == 1)
                    {
                        tree.Child(0).WrapIn(and);
                    }

                    tree = and;
                }
                else
                {
                    // Below the top the cursor is usually a primitive: it climbs to an And parent,
                    // climbs past a Not into an And grandparent, or otherwise is wrapped, directly
                    // or through its Not, in a new AndFilterNode. A cursor already on an And stays
                    // put.
                    if (tree is AndFilterNode == false)
                    {
                        if (tree.Parent() is AndFilterNode)
                        {
                            tree = tree.Parent();
                        }
                        else if (tree.Parent() is NotFilterNode)
                        {
                            NotFilterNode not = tree.Parent() as NotFilterNode;
                            if (not.Parent() is AndFilterNode)
                            {
                                tree = not.Parent();
                            }
                            else
                            {
                                AndFilterNode and = new AndFilterNode(not.Parent());
                                not.WrapIn(and);
                                tree = and;
                            }
                        }
                        else
                        {
                            AndFilterNode and = new AndFilterNode(tree.Parent());
                            tree.WrapIn(and);
                            tree = and;
                        }
                    }
                }
            }
            else if (token is OrOperatorToken)
            {
                // OR looks up to three levels for an existing OrFilterNode so AND binds tighter than OR. A
                // deeper tree is rejected.
                if (tree.Parent() == null)
                {
                    OrFilterNode or = new OrFilterNode(tree);

                    if (tree.ChildCount() == 1)
                    {
                        tree.Child(0).WrapIn(or);
                    }

                    tree = or;
                }
                else
                {
                    // Each level checks first for an Or to climb to, then for the root, where a
                    // new OrFilterNode wraps the node just below the root, so an And subtree
                    // already under the root ends up as a child of the Or.
                    if (tree is OrFilterNode == false)
                    {
                        if (tree.Parent() is OrFilterNode)
                        {
                            tree = tree.Parent();
                        }
                        else if (tree.Parent().Parent() == null)
                        {
                            OrFilterNode or = new OrFilterNode(tree.Parent());
                            tree.WrapIn(or);
                            tree = or;
                        }
                        else if (tree.Parent().Parent() is OrFilterNode)
                        {
                            tree = tree.Parent().Parent();
                        }
                        else if (tree.Parent().Parent().Parent() == null)
                        {
                            OrFilterNode or = new OrFilterNode(tree.Parent().Parent());
                            tree.Parent().WrapIn(or);
                            tree = or;
                        }
                        else if (tree.Parent().Parent().Parent() is OrFilterNode)
                        {
                            tree = tree.Parent().Parent().Parent();
                        }
                        else
                        {
                            throw new Exception(StringTable.aun(-1748551026));
                        }
                    }
                }
            }
            else if (token is OpenGroupToken)
            {
                // The new group becomes the cursor, so the tokens inside the parentheses build
                // below it.
                tree = new GroupFilterNode(tree);
            }
            else
            {
                if (token is EmptyNode)
                {
                    while (tree is GroupFilterNode == false)
                    {
                        tree = tree.Parent();
                    }

                    if (tree is GroupFilterNode)
                    {
                        GroupFilterNode group = tree as GroupFilterNode;
                        // A group may hold one subtree. With one, that child is moved to the
                        // group's enclosing node and added there, and the cursor ends on the
                        // enclosing node, so the next operator works in the outer context; with
                        // none, the cursor steps to the group's parent.
                        if (group.ChildCount() > 1)
                            throw new Exception(StringTable.aun(-1748550914));

                        if (group.ChildCount() == 1)
                        {
                            tree = group.Child(0);
                            tree.Parent(group.Enclosing());
                            tree.Parent().Add(tree);
                        }

                        tree = tree.Parent();
                        continue;
                    }

                    throw new Exception(StringTable.aun(-1748551126));
                }
            }
        }

        return selector;
    }

    public bool HasRules()
    {
        return root.ChildCount() > 0;
    }

    public bool IsEmpty()
    {
        return true;
    }

    public int CountRules()
    {
        return root.ChildCount();
    }

    public bool Matches(IPEndPoint source, IPEndPoint destination, string protocol)
    {
        // The protocol text is matched case-insensitively against the RFC1700Protocols members;
        // text that Enum.TryParse rejects yields false without evaluating the filter, even for a
        // filter with no rules.
        if (Enum.TryParse(protocol, true,
            out IPv4Packet.RFC1700Protocols protoEnum))
        {
            FlowUtils.FiveTuple flow = new FlowUtils.FiveTuple(source, destination, protoEnum);
            return ContainsItem(flow);
        }
        else
        {
            return false;
        }
    }

    public bool ContainsItem(FlowUtils.FiveTuple flow)
    {
        // A null flow never matches, while a filter with no rules matches every other flow.
        if (flow == null)
            return false;

        if (root.ChildCount() == 0) 
            return true;
        
        // More than one top-level child throws instead of being combined.
        if (this.root.ChildCount() > 1) throw new Exception(StringTable.aun(-1748551069));

        return this.Evaluate(flow, this.root.Child(0));
    }

    /// <summary>
    /// An expression has no use for an equality comparer: same as ContainsItem.
    /// </summary>
    public bool ContainsItemWith(FlowUtils.FiveTuple flow, IEqualityComparer<FlowUtils.FiveTuple> comparer) => ContainsItem(flow);

    /// <summary>
    /// Recursively evaluates one node against the flow. Or is true at its first true child and
    /// false when it has none, And is false at its first false child and true when it has none, and
    /// Not and group nodes use their first child only.
    /// </summary>
    private bool Evaluate(FlowUtils.FiveTuple flow, FlowSet exp)
    {
        if (exp is OrFilterNode)
        {
            foreach (FlowSet child in exp.GetChildren())
            {
                if (this.Evaluate(flow, child))
                    return true;
            }
            return false;
        }
        else if (exp is AndFilterNode)
        {
            foreach (FlowSet child in exp.GetChildren())
            {
                if (!this.Evaluate(flow, child))
                    return false;
            }
            return true;
        }
        else if (exp is NotFilterNode)
        {
            return !this.Evaluate(flow, exp.Child(0));
        }
        else if (exp is GroupFilterNode)
        {
            return this.Evaluate(flow, exp.Child(0));
        }
        else if (exp is ParentNode)
        {
            ParentNode primitive = exp as ParentNode;

            // Collects the primitive's parts; a later part of the same kind replaces an earlier
            // one, and any other token kind throws.
            ProtocolHolder protocol = null;
            RecordKinds type = null;
            FilterValueToken value = null;
            foreach (BaseNode part in primitive.GetChildren())
            {
                if (part is ProtocolHolder)
                {
                    protocol = part as ProtocolHolder;
                }
                else if (part is RecordKinds)
                {
                    type = part as RecordKinds;
                }
                else if (part is FilterValueToken)
                {
                    value = part as FilterValueToken;
                }
                else
                {
                    throw new Exception(StringTable.aun(-1748551082) + part.GetType());
                }
            }

            if (type == null)
            {
                if (protocol == null ||
                    protocol.Protocol() == ProtocolHolder.QProtocol.any ||
                    protocol.Protocol() == ProtocolHolder.QProtocol.Ip ||
                    protocol.Protocol() == ProtocolHolder.QProtocol.Ip6)
                {
                    if ((value != null) && IPAddress.TryParse(value.GetText(), out IPAddress _))
                    {
                        RecordKinds hostType = new RecordKinds();

                        hostType.Type(RecordKinds.QType.host);

                        type = hostType;
                    }
                }
            }

            if (protocol == null && type == null && value == null)
            {
                throw new Exception(StringTable.aun(-1748550213));
            }

            // Protocol keywords compare the flow's protocol number, while ip and ip6 compare the
            // address family of EndPointBig; any, and any keyword not listed, adds no check here.
            if (protocol != null)
            {
                if (protocol.Protocol() == ProtocolHolder.QProtocol.tcp)
                {
                    if (flow.Protocol != IPv4Packet.RFC1700Protocols.TransmissionControlProtocol)
                        return false;
                }
                else if (protocol.Protocol() == ProtocolHolder.QProtocol.udp)
                {
                    if (flow.Protocol != IPv4Packet.RFC1700Protocols.UserDatagramProtocol)
                        return false;
                }
                else if (protocol.Protocol() == ProtocolHolder.QProtocol.Sctp)
                {
                    if (flow.Protocol != IPv4Packet.RFC1700Protocols.StreamControlTransmissionProtocol)
                        return false;
                }
                else if (protocol.Protocol() == ProtocolHolder.QProtocol.icmp)
                {
                    if (flow.Protocol != IPv4Packet.RFC1700Protocols.InternetControlMessageProtocol)
                        return false;
                }
                else if (protocol.Protocol() == ProtocolHolder.QProtocol.icmp6)
                {
                    if (flow.Protocol != IPv4Packet.RFC1700Protocols.IPv6FragmentHeader_IPv6ICMP)
                        return false;
                }
                else if (protocol.Protocol() == ProtocolHolder.QProtocol.igmp)
                {
                    if (flow.Protocol != IPv4Packet.RFC1700Protocols.InternetGroupManagementProtocol)
                        return false;
                }
                else if (protocol.Protocol() == ProtocolHolder.QProtocol.Gre)
                {
                    if (flow.Protocol != IPv4Packet.RFC1700Protocols.GenericRoutingEncapsulation)
                        return false;
                }
                else if (protocol.Protocol() == ProtocolHolder.QProtocol.Ip)
                {
                    if (flow.EndPointBig.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        return false;
                }
                else if (protocol.Protocol() == ProtocolHolder.QProtocol.Ip6)
                {
                    if (flow.EndPointBig.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                        return false;
                }
            }

            if (type != null)
            {
                if (type.Type() == RecordKinds.QType.host)
                {
                    // Host matching rechecks the family for ip and ip6, then accepts the address
                    // on either end of the flow.
                    if (protocol != null)
                    {
                        if (protocol.Protocol() == ProtocolHolder.QProtocol.Ip)
                        {
                            if (flow.EndPointBig.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                                return false;
                        }
                        else if (protocol.Protocol() == ProtocolHolder.QProtocol.Ip6)
                        {
                            if (flow.EndPointBig.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                                return false;
                        }
                    }

                    IPAddress host = IPAddress.Parse(value.GetText());

                    if (flow.EndPointBig.Address.Equals(host))
                        return true;
                    if (flow.EndPointSmall.Address.Equals(host))
                        return true;

                    return false;
                }
                else if (type.Type() == RecordKinds.QType.net)
                {
                    // Prefix starts at 255, above any valid length, and each regex match
                    // overwrites it, so with several matches the last one wins.
                    IPAddress subnet = null;
                    byte prefix = 255;

                    string c = StringTable.aun(-1748550248);
                    string b = StringTable.aun(-1748550201);

                    if (Regex.IsMatch(value.GetText(), c))
                    {
                        foreach (Match item in Regex.Matches(value.GetText(), c))
                        {
                            string network = item.Groups[StringTable.aun(-1748550437)].Value;
                            // Pads the network text with a fixed suffix until it has three dots,
                            // unless it contains a fixed marker, so a shortened dotted network
                            // parses as a full address.
                            while (network.Contains(StringTable.aun(-1748547650)) == false
                                   && network.Count(ch => ch == '.') < 3)
                            {
                                network = network + StringTable.aun(-1748550624);
                            }

                            subnet = IPAddress.Parse(network);
                            prefix = byte.Parse(item.Groups[StringTable.aun(-1748550615)].Value);
                        }

                        // The first form is range-checked by family, at most 32 bits for IPv4 and
                        // 128 for IPv6; the second form only against 128.
                        if (subnet == null ||
                            (subnet.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && prefix > 32)
                            || (subnet.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 &&
                                prefix > 128))
                        {
                            throw new Exception(StringTable.aun(-1748550596) + value.GetText());
                        }
                    }
                    else if (Regex.IsMatch(value.GetText(), b))
                    {
                        foreach (Match item in Regex.Matches(value.GetText(), b))
                        {
                            subnet = IPAddress.Parse(item.Groups[StringTable.aun(-1748550437)].Value);
                            prefix = byte.Parse(item.Groups[StringTable.aun(-1748550615)].Value);
                        }

                        if (subnet == null || prefix > 128)
                        {
                            throw new Exception(StringTable.aun(-1748550596) + value.GetText());
                        }
                    }

                    // Either endpoint inside the subnet is enough.
                    if (NetworkHelper.InSameSubnet(flow.EndPointBig.Address, subnet, prefix))
                        return true;
                    if (NetworkHelper.InSameSubnet(flow.EndPointSmall.Address, subnet, prefix))
                        return true;

                    return false;
                }
                else if (type.Type() == RecordKinds.QType.port)
                {
                    // Without a protocol, a port test applies to any flow; with one, only tcp, udp
                    // and sctp are allowed, and others throw.
                    if (protocol != null)
                    {
                        if (protocol.Protocol() == ProtocolHolder.QProtocol.tcp ||
                            protocol.Protocol() == ProtocolHolder.QProtocol.udp ||
                            protocol.Protocol() == ProtocolHolder.QProtocol.Sctp)
                        {
                            // ports only exist for these protocols
                        }
                        else
                        {
                            throw new Exception(StringTable.aun(-1748550639) + protocol.ToString());
                        }
                    }

                    // The port is parsed on each evaluation and compared with both ends, so port
                    // 53 matches whether 53 is the big or the small endpoint's port.
                    int prt = int.Parse(value.GetText());
                    if (flow.EndPointBig.Port == prt)
                        return true;
                    if (flow.EndPointSmall.Port == prt)
                        return true;

                    return false;
                }
                else if (type.Type() == RecordKinds.QType.vlan)
                {
                    // The value must parse as a ushort, 0 to 65535, or evaluation throws; then
                    // only the flow's VLAN is compared.
                    ushort vid = ushort.Parse(value.GetText());

                    return flow.VLAN == vid;
                }
                else
                {
                    throw new Exception(StringTable.aun(-1748550578) + type.ToString());
                }
            }
            
            // A primitive with no record type, such as a bare protocol, passes once the protocol
            // checks above pass.
            return true;
        }
        else
        {
            throw new Exception(StringTable.aun(-1748549727) + exp.ToString());
        }
    }
}
