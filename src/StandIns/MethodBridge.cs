// Stand-in for the protection runtime's interpreter: the parts of MethodBridge that no file holds
// (its constructor, state, entry points, internals and the opcode handlers that BuildOpcodeTable
// names), with OpcodeEntry, LockState, ObjectVisitor, FieldDescriptor2, FieldDescriptor,
// BinaryStreamReader and the missing members of IByteReader, ProtocolLayer, LayerHeader and
// LayerDescriptor. The interpreter's code and the encrypted methods it runs are not in this build:
// every member refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

/// <summary>
/// Every static handler in MethodBridge has this shape: the bridge it acts on plus one operand.
/// OpcodeEntry's constructor takes one such delegate together with a FieldDescriptor2.
/// </summary>
internal delegate void ObjectVisitor(MethodBridge vm, DynamicValue operand);

internal sealed partial class MethodBridge
{
    /// <summary>
    /// Because it is static, one lock object is shared by every MethodBridge in the process rather
    /// than held per instance.
    /// </summary>
    private static readonly object syncLock = new object();
    /// <summary>
    /// These four readonly fields can only be assigned in a constructor or an initializer. Since
    /// the constructor throws, no instance ever holds values in them.
    /// </summary>
    private readonly BinaryStreamReader reader;
    private readonly List<DynamicValue> objects;
    private readonly Module module;
    private readonly CallFrame frame;
    /// <summary>
    /// These fields are mutable, unlike the readonly ones above. baseOffset is a long, so it can
    /// hold stream positions beyond the int range, while position is a uint and cannot be negative.
    /// </summary>
    private Stream stream;
    private long baseOffset;
    private object currentObject;
    private uint position;

    /// <summary>
    /// The constructor takes a FieldRegistry and throws through ProtectedCode.Missing(). new
    /// MethodBridge(...) therefore never completes, and no instance member below can be reached
    /// through a built object.
    /// </summary>
    public MethodBridge(FieldRegistry registry) => throw ProtectedCode.Missing();

    /// <summary>
    /// The four public entry points each take a resource Stream, a string key and an object[] of
    /// arguments. InvokeAction and ekr return nothing, InvokeFunction and abe return object, and
    /// every one of them throws.
    /// </summary>
    public void InvokeAction(Stream resource, string methodKey, object[] args) => throw ProtectedCode.Missing();
    public object InvokeFunction(Stream resource, string methodKey, object[] args) => throw ProtectedCode.Missing();
    /// <summary>
    /// This public abe is one of seven abe overloads in the class, told apart only by their
    /// parameter lists. Of these, only the static one further down matches ObjectVisitor.
    /// </summary>
    public object abe(Stream resource, string methodKey, object[] args) => throw ProtectedCode.Missing();
    public void ekr(Stream resource, string methodKey, object[] args) => throw ProtectedCode.Missing();

    /// <summary>
    /// These are the private abe overloads. One takes a stream, an offset and a name. One takes
    /// argument, type and generic-type arrays. One maps an int token and a flag to a Type. One
    /// stores a value at a long index of an Array. One takes a uint. All of them throw.
    /// </summary>
    private void abe(Stream input, long offset, string name) => throw ProtectedCode.Missing();
    private object abe(object[] arguments, Type[] argumentTypes, Type[] genericTypes, object[] extraArguments) => throw ProtectedCode.Missing();
    private Type abe(int typeToken, bool flag) => throw ProtectedCode.Missing();
    private void abe(Type elementType, object value, long index, Array array) => throw ProtectedCode.Missing();
    private void abe(uint target) => throw ProtectedCode.Missing();
    /// <summary>
    /// abg, acg, ach, acr and aew share their names with static handlers below. C# picks an
    /// overload by its parameters, so a method group converted to ObjectVisitor binds only to the
    /// static (MethodBridge, DynamicValue) form.
    /// </summary>
    private void abg(object value) => throw ProtectedCode.Missing();
    private void acg() => throw ProtectedCode.Missing();
    private void acg(object value) => throw ProtectedCode.Missing();
    private void acg(bool first, bool second) => throw ProtectedCode.Missing();
    private void ach() => throw ProtectedCode.Missing();
    private void acr(bool value) => throw ProtectedCode.Missing();
    private void aew(bool value) => throw ProtectedCode.Missing();
    /// <summary>
    /// ekk, ekq and eky return a DynamicValue, a long and the FieldInfo for an int token, and each
    /// of them throws.
    /// </summary>
    private DynamicValue ekk() => throw ProtectedCode.Missing();
    private long ekq() => throw ProtectedCode.Missing();
    private FieldInfo eky(int token) => throw ProtectedCode.Missing();
    /// <summary>
    /// These static helpers take two DynamicValue operands. ach also takes a flag and returns a
    /// DynamicValue, while acr returns a bool.
    /// </summary>
    private static DynamicValue ach(DynamicValue left, DynamicValue right, bool flag) => throw ProtectedCode.Missing();
    private static bool acr(DynamicValue left, DynamicValue right) => throw ProtectedCode.Missing();
    /// <summary>
    /// elq maps an int to BindingFlags, the System.Reflection enum used when members are looked up.
    /// It throws like the rest.
    /// </summary>
    private static BindingFlags elq(int flags) => throw ProtectedCode.Missing();

    /// <summary>
    /// OpcodeEntry pairs a FieldDescriptor2 with the ObjectVisitor handler that goes with it. Its
    /// only member, the constructor, throws.
    /// </summary>
    private sealed class OpcodeEntry
    {
        public OpcodeEntry(FieldDescriptor2 descriptor, ObjectVisitor handler) => throw ProtectedCode.Missing();
    }

    /// <summary>
    /// LockState is a struct with one field and no throwing member. IsSet is false in
    /// default(LockState), since struct fields start at their default values.
    /// </summary>
    private struct LockState
    {
        public bool IsSet;
    }

    /// <summary>
    /// ems, emu and emr return an int, a bool and a string, and each throws. The readonly frame
    /// field is of this type.
    /// </summary>
    private sealed class CallFrame
    {
        public int ems() => throw ProtectedCode.Missing();
        public bool emu() => throw ProtectedCode.Missing();
        public string emr() => throw ProtectedCode.Missing();
    }

    /// <summary>
    /// This is the first of 192 static handlers. Each matches ObjectVisitor and has no access
    /// modifier, so it is private to MethodBridge, and each throws through ProtectedCode.Missing().
    /// </summary>
    static void agt(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adv(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abw(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahi(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aii(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aep(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agx(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acl(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abm(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aio(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aby(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abq(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// This is the static counterpart of the instance aew(bool). Only this form fits ObjectVisitor.
    /// </summary>
    static void aew(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acv(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adu(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void age(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abk(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abr(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ade(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abn(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abu(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aip(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agn(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// The instance acg overloads take no argument, an object, or two bools, so none of them
    /// clashes with this static form.
    /// </summary>
    static void acg(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aco(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abd(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acm(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// The other two acr overloads take a bool, or two DynamicValue operands and return a bool.
    /// This void (MethodBridge, DynamicValue) form is therefore the only one an ObjectVisitor can
    /// hold.
    /// </summary>
    static void acr(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// PushInt has a readable name, but its body throws like every other handler's.
    /// </summary>
    static void PushInt(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ael(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abi(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aff(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// This static abg sits beside the instance abg(object). The two are told apart by their
    /// parameter lists.
    /// </summary>
    static void abg(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agg(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adw(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ags(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agp(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aci(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aes(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aif(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahg(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahm(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aet(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adk(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahq(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aiv(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// This static abe is the only abe overload that fits ObjectVisitor.
    /// </summary>
    static void abe(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agu(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adi(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afa(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aer(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ada(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aeq(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aek(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afh(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahb(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adt(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aiq(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ago(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ace(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afo(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abl(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ail(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afe(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aix(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahd(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agm(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahh(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aie(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adm(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adx(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ady(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abj(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adq(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahy(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahv(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agq(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abp(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acd(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agj(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acn(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aeb(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acq(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abf(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acb(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agi(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agf(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afi(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aja(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aeh(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahf(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afn(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afb(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aht(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahc(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahr(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahu(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adc(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahw(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ado(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aen(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void act(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adj(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aik(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aeg(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adr(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aig(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aiz(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adb(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aiy(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ack(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afk(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ads(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agw(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aid(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ait(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aed(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adp(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abh(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afm(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afj(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahj(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abv(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agd(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acu(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aij(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aim(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aey(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahe(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acw(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ain(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adf(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agk(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agr(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abo(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afd(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agc(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aiu(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahs(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adn(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aca(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// PushUInt throws, as PushInt does, so neither one pushes anything here.
    /// </summary>
    static void PushUInt(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahp(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agz(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aex(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afc(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aem(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahk(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aho(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adh(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acs(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aeo(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aia(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aeu(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aez(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abz(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agv(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adg(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acx(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ais(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acz(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acc(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahl(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void afg(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acy(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahz(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adl(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agy(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// The other ach overloads take nothing, or two DynamicValue operands and a bool. This is the
    /// one that fits ObjectVisitor.
    /// </summary>
    static void ach(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abx(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aha(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aei(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aib(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aev(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aej(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aic(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agh(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void agl(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aec(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aiw(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aea(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void air(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abt(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void acj(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahn(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aih(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void adz(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void abs(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aee(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void ahx(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    static void aef(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
    /// <summary>
    /// This is the last of the 192 handlers.
    /// </summary>
    static void afl(MethodBridge vm, DynamicValue operand) => throw ProtectedCode.Missing();
}

/// <summary>
/// FieldDescriptor2 is built from two ints, and dim returns an int. Both the constructor and dim
/// throw, so no FieldDescriptor2 exists to pass to OpcodeEntry.
/// </summary>
internal sealed class FieldDescriptor2
{
    public FieldDescriptor2(int code, int operandKind) => throw ProtectedCode.Missing();
    public int dim() => throw ProtectedCode.Missing();
}

/// <summary>
/// esc returns a FieldInfo and throws.
/// </summary>
internal sealed class FieldDescriptor
{
    public FieldInfo esc() => throw ProtectedCode.Missing();
}

/// <summary>
/// There is one accessor per return type: czj returns an IByteReader, and the others return sbyte,
/// byte, ushort, int, uint, long, float and double. Every one of them throws.
/// </summary>
internal sealed class BinaryStreamReader
{
    public IByteReader czj() => throw ProtectedCode.Missing();
    public sbyte erf() => throw ProtectedCode.Missing();
    public byte ere() => throw ProtectedCode.Missing();
    public ushort erm() => throw ProtectedCode.Missing();
    public int czn() => throw ProtectedCode.Missing();
    public uint eri() => throw ProtectedCode.Missing();
    public long erj() => throw ProtectedCode.Missing();
    public float ero() => throw ProtectedCode.Missing();
    public double erp() => throw ProtectedCode.Missing();
}

internal abstract partial class IByteReader
{
    /// <summary>
    /// These four members are abstract, with no body here. Subclasses supply them, so they do not
    /// go through ProtectedCode.Missing().
    /// </summary>
    public abstract int Read(byte[] buffer, int offset, int count);
    public abstract void Write(byte[] buffer, int offset, int count);
    /// <summary>
    /// It takes the same (buffer, offset, count) parameters as Read and Write and returns an int.
    /// The long-returning member below takes no arguments.
    /// </summary>
    public abstract int __ndaae906b01be15ef0d277d2c(byte[] buffer, int offset, int count);
    public abstract long __ne7b7c1f20e24da658e10f0ec();
}

/// <summary>
/// ProtocolLayer is an abstract base whose two virtual members throw unless a subclass overrides
/// them. Domain is a byte property and GetSegmentType a byte method.
/// </summary>
internal abstract class ProtocolLayer
{
    public virtual byte Domain => throw ProtectedCode.Missing();
    public virtual byte GetSegmentType() => throw ProtectedCode.Missing();
}

internal sealed partial class LayerHeader
{
    /// <summary>
    /// eoi returns an int and eoj a ProtocolLayer, and both throw.
    /// </summary>
    public int eoi() => throw ProtectedCode.Missing();
    public ProtocolLayer eoj() => throw ProtectedCode.Missing();
}

internal sealed partial class LayerDescriptor
{
    /// <summary>
    /// eok returns a string and eol an int, and both throw.
    /// </summary>
    public string eok() => throw ProtectedCode.Missing();
    public int eol() => throw ProtectedCode.Missing();
}
