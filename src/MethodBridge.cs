using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed partial class MethodBridge
{
    /// <summary>
    /// Builds the dispatch table from instruction codes to handlers. Each key is the value that
    /// dim() returns for a registry entry. Dictionary.Add throws ArgumentException if two entries
    /// produce the same key, so every code must be unique or construction fails outright. The
    /// initial capacity of 256 only presizes the table and puts no limit on the number of codes.
    /// </summary>
    private static Dictionary<int, MethodBridge.OpcodeEntry> BuildOpcodeTable(FieldRegistry registry)
    {
        Dictionary<int, OpcodeEntry> table = new Dictionary<int, OpcodeEntry>(256);
        FieldDescriptor2 entry = registry.FieldEntry113;
        // A handler receives the machine and the decoded operand. Handlers that take no operand
        // ignore the second argument.
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry113, (ObjectVisitor) agt));
        entry = registry.FieldEntry193;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry193, (ObjectVisitor) adv));
        entry = registry.FieldEntry127;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry127, (ObjectVisitor) abw));
        entry = registry.FieldEntry173;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry173, (ObjectVisitor) ahi));
        entry = registry.FieldEntry089;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry089, (ObjectVisitor) aii));
        entry = registry.FieldEntry013;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry013, (ObjectVisitor) aep));
        entry = registry.FieldEntry117;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry117, (ObjectVisitor) agx));
        entry = registry.FieldEntry199;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry199, (ObjectVisitor) acl));
        entry = registry.FieldEntry003;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry003, (ObjectVisitor) PushEmptyValue));
        entry = registry.FieldEntry166;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry166, (ObjectVisitor) abm));
        entry = registry.FieldEntry011;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry011, (ObjectVisitor) aio));
        entry = registry.FieldEntry096;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry096, (ObjectVisitor) aby));
        entry = registry.FieldEntry187;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry187, (ObjectVisitor) abq));
        entry = registry.FieldEntry010;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry010, (ObjectVisitor) aew));
        entry = registry.FieldEntry114;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry114, (ObjectVisitor) acv));
        entry = registry.FieldEntry009;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry009, (ObjectVisitor) adu));
        entry = registry.FieldEntry109;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry109, (ObjectVisitor) age));
        entry = registry.FieldEntry078;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry078, (ObjectVisitor) abk));
        entry = registry.FieldEntry082;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry074, (ObjectVisitor) abr));
        entry = registry.FieldEntry108;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry108, (ObjectVisitor) ade));
        entry = registry.FieldEntry191;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry191, (ObjectVisitor) abn));
        entry = registry.FieldEntry151;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry151, (ObjectVisitor) abu));
        entry = registry.FieldEntry161;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry161, (ObjectVisitor) aip));
        entry = registry.FieldEntry017;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry017, (ObjectVisitor) agn));
        entry = registry.FieldEntry168;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry168, (ObjectVisitor) acg));
        entry = registry.FieldEntry160;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry160, (ObjectVisitor) aco));
        entry = registry.FieldEntry171;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry171, (ObjectVisitor) abd));
        entry = registry.FieldEntry132;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry132, (ObjectVisitor) acm));
        entry = registry.FieldEntry188;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry188, (ObjectVisitor) acr));
        entry = registry.FieldEntry090;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry090, (ObjectVisitor) PushInt64Type));
        entry = registry.FieldEntry198;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry198, (ObjectVisitor) CheckAndRecordReference));
        entry = registry.FieldEntry094;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry094, (ObjectVisitor) ael));
        entry = registry.FieldEntry195;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry195, (ObjectVisitor) abi));
        entry = registry.FieldEntry189;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry189, (ObjectVisitor) aff));
        entry = registry.FieldEntry115;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry115, (ObjectVisitor) abg));
        entry = registry.FieldEntry107;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry107, (ObjectVisitor) agg));
        entry = registry.FieldEntry005;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry005, (ObjectVisitor) adw));
        entry = registry.FieldEntry053;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry053, (ObjectVisitor) ags));
        entry = registry.FieldEntry014;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry014, (ObjectVisitor) agp));
        entry = registry.FieldEntry135;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry135, (ObjectVisitor) StoreArrayElement));
        entry = registry.FieldEntry068;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry068, (ObjectVisitor) aci));
        entry = registry.FieldEntry006;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry006, (ObjectVisitor) aes));
        entry = registry.FieldEntry088;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry088, (ObjectVisitor) StoreStaticField));
        entry = registry.FieldEntry208;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry208, (ObjectVisitor) aif));
        entry = registry.FieldEntry156;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry156, (ObjectVisitor) ahg));
        entry = registry.FieldEntry140;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry140, (ObjectVisitor) ahm));
        entry = registry.FieldEntry041;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry041, (ObjectVisitor) aet));
        entry = registry.FieldEntry097;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry097, (ObjectVisitor) adk));
        entry = registry.FieldEntry205;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry205, (ObjectVisitor) ahq));
        entry = registry.FieldEntry154;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry154, (ObjectVisitor) aiv));
        entry = registry.FieldEntry057;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry057, (ObjectVisitor) abe));
        entry = registry.FieldEntry070;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry070, (ObjectVisitor) agu));
        entry = registry.FieldEntry035;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry035, (ObjectVisitor) adi));
        entry = registry.FieldEntry040;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry040, (ObjectVisitor) afa));
        entry = registry.FieldEntry080;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry080, (ObjectVisitor) aer));
        entry = registry.FieldEntry211;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry211, (ObjectVisitor) ada));
        entry = registry.FieldEntry202;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry202, (ObjectVisitor) aeq));
        entry = registry.FieldEntry062;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry062, (ObjectVisitor) aek));
        entry = registry.FieldEntry123;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry123, (ObjectVisitor) PushBooleanTrue));
        entry = registry.FieldEntry149;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry149, (ObjectVisitor) afh));
        entry = registry.FieldEntry152;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry152, (ObjectVisitor) ahb));
        entry = registry.FieldEntry049;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry049, (ObjectVisitor) adt));
        entry = registry.FieldEntry022;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry022, (ObjectVisitor) aiq));
        entry = registry.FieldEntry142;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry142, (ObjectVisitor) ago));
        entry = registry.FieldEntry206;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry206, (ObjectVisitor) ace));
        entry = registry.FieldEntry039;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry039, (ObjectVisitor) afo));
        entry = registry.FieldEntry194;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry194, (ObjectVisitor) abl));
        entry = registry.FieldEntry025;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry025, (ObjectVisitor) ail));
        entry = registry.FieldEntry128;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry128, (ObjectVisitor) afe));
        entry = registry.FieldEntry029;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry029, (ObjectVisitor) aix));
        entry = registry.FieldEntry071;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry071, (ObjectVisitor) ahd));
        entry = registry.FieldEntry036;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry036, (ObjectVisitor) agm));
        entry = registry.FieldEntry215;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry215, (ObjectVisitor) PushBooleanFalse));
        entry = registry.FieldEntry138;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry138, (ObjectVisitor) ahh));
        entry = registry.FieldEntry027;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry027, (ObjectVisitor) aie));
        entry = registry.FieldEntry179;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry179, (ObjectVisitor) adm));
        entry = registry.FieldEntry214;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry214, (ObjectVisitor) adx));
        entry = registry.FieldEntry072;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry072, (ObjectVisitor) ady));
        entry = registry.FieldEntry064;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry064, (ObjectVisitor) abj));
        entry = registry.FieldEntry203;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry203, (ObjectVisitor) BreakIntoDebugger));
        entry = registry.FieldEntry060;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry060, (ObjectVisitor) adq));
        entry = registry.FieldEntry021;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry021, (ObjectVisitor) ahy));
        entry = registry.FieldEntry144;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry144, (ObjectVisitor) ahv));
        entry = registry.FieldEntry093;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry093, (ObjectVisitor) agq));
        entry = registry.FieldEntry084;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry084, (ObjectVisitor) PushLiteralThree));
        entry = registry.FieldEntry213;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry213, (ObjectVisitor) abp));
        entry = registry.FieldEntry201;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry201, (ObjectVisitor) acd));
        entry = registry.FieldEntry131;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry131, (ObjectVisitor) agj));
        entry = registry.FieldEntry092;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry092, (ObjectVisitor) acn));
        entry = registry.FieldEntry184;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry184, (ObjectVisitor) aeb));
        entry = registry.FieldEntry066;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry066, (ObjectVisitor) acq));
        entry = registry.FieldEntry116;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry116, (ObjectVisitor) abf));
        entry = registry.FieldEntry046;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry046, (ObjectVisitor) acb));
        entry = registry.FieldEntry081;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry081, (ObjectVisitor) agi));
        entry = registry.FieldEntry091;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry091, (ObjectVisitor) agf));
        entry = registry.FieldEntry177;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry177, (ObjectVisitor) afi));
        entry = registry.FieldEntry030;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry030, (ObjectVisitor) aja));
        entry = registry.FieldEntry122;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry122, (ObjectVisitor) aeh));
        entry = registry.FieldEntry167;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry167, (ObjectVisitor) ahf));
        entry = registry.FieldEntry073;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry073, (ObjectVisitor) afn));
        entry = registry.FieldEntry163;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry163, (ObjectVisitor) afb));
        entry = registry.FieldEntry087;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry087, (ObjectVisitor) aht));
        entry = registry.FieldEntry075;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry075, (ObjectVisitor) ahc));
        entry = registry.FieldEntry143;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry143, (ObjectVisitor) ahr));
        entry = registry.FieldEntry063;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry063, (ObjectVisitor) ahu));
        entry = registry.FieldEntry023;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry023, (ObjectVisitor) adc));
        entry = registry.FieldEntry007;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry007, (ObjectVisitor) ahw));
        entry = registry.FieldEntry196;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry196, (ObjectVisitor) ado));
        entry = registry.FieldEntry059;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry059, (ObjectVisitor) aen));
        entry = registry.FieldEntry054;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry054, (ObjectVisitor) act));
        entry = registry.FieldEntry002;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry002, (ObjectVisitor) adj));
        entry = registry.FieldEntry079;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry079, (ObjectVisitor) PassValueThrough));
        entry = registry.FieldEntry032;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry032, (ObjectVisitor) aik));
        entry = registry.FieldEntry015;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry015, (ObjectVisitor) aeg));
        entry = registry.FieldEntry019;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry019, (ObjectVisitor) adr));
        entry = registry.FieldEntry101;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry101, (ObjectVisitor) aig));
        entry = registry.FieldEntry155;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry155, (ObjectVisitor) aiz));
        entry = registry.FieldEntry178;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry178, (ObjectVisitor) adb));
        entry = registry.FieldEntry076;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry076, (ObjectVisitor) aiy));
        entry = registry.FieldEntry137;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry137, (ObjectVisitor) ack));
        entry = registry.FieldEntry126;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry126, (ObjectVisitor) afk));
        entry = registry.FieldEntry020;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry020, (ObjectVisitor) ads));
        entry = registry.FieldEntry055;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry055, (ObjectVisitor) agw));
        entry = registry.FieldEntry175;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry175, (ObjectVisitor) aid));
        entry = registry.FieldEntry051;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry051, (ObjectVisitor) ait));
        entry = registry.FieldEntry048;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry048, (ObjectVisitor) PushTrueValues));
        entry = registry.FieldEntry031;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry031, (ObjectVisitor) aed));
        entry = registry.FieldEntry052;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry052, (ObjectVisitor) adp));
        entry = registry.FieldEntry034;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry034, (ObjectVisitor) abh));
        entry = registry.FieldEntry136;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry136, (ObjectVisitor) afm));
        entry = registry.FieldEntry146;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry146, (ObjectVisitor) afj));
        entry = registry.FieldEntry111;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry111, (ObjectVisitor) ahj));
        entry = registry.FieldEntry044;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry044, (ObjectVisitor) abv));
        entry = registry.FieldEntry182;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry182, (ObjectVisitor) agd));
        entry = registry.FieldEntry150;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry150, (ObjectVisitor) acu));
        entry = registry.FieldEntry129;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry129, (ObjectVisitor) aij));
        entry = registry.FieldEntry047;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry047, (ObjectVisitor) aim));
        entry = registry.FieldEntry134;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry134, (ObjectVisitor) aey));
        entry = registry.FieldEntry024;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry024, (ObjectVisitor) ahe));
        entry = registry.FieldEntry121;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry121, (ObjectVisitor) acw));
        entry = registry.FieldEntry174;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry174, (ObjectVisitor) ain));
        entry = registry.FieldEntry170;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry170, (ObjectVisitor) adf));
        entry = registry.FieldEntry112;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry112, (ObjectVisitor) agk));
        entry = registry.FieldEntry045;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry045, (ObjectVisitor) agr));
        entry = registry.FieldEntry103;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry103, (ObjectVisitor) abo));
        entry = registry.FieldEntry050;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry050, (ObjectVisitor) afd));
        entry = registry.FieldEntry100;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry100, (ObjectVisitor) agc));
        entry = registry.FieldEntry186;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry186, (ObjectVisitor) aiu));
        entry = registry.FieldEntry105;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry105, (ObjectVisitor) ahs));
        entry = registry.FieldEntry159;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry159, (ObjectVisitor) adn));
        entry = registry.FieldEntry169;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry169, (ObjectVisitor) aca));
        entry = registry.FieldEntry165;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry165, (ObjectVisitor) PushUInt32Type));
        entry = registry.FieldEntry209;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry209, (ObjectVisitor) ahp));
        entry = registry.FieldEntry086;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry086, (ObjectVisitor) agz));
        entry = registry.FieldEntry133;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry133, (ObjectVisitor) aex));
        entry = registry.FieldEntry120;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry120, (ObjectVisitor) afc));
        entry = registry.FieldEntry139;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry139, (ObjectVisitor) aem));
        entry = registry.FieldEntry153;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry153, (ObjectVisitor) ahk));
        entry = registry.FieldEntry016;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry016, (ObjectVisitor) aho));
        entry = registry.FieldEntry183;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry183, (ObjectVisitor) adh));
        entry = registry.FieldEntry061;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry061, (ObjectVisitor) acs));
        entry = registry.FieldEntry212;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry212, (ObjectVisitor) aeo));
        entry = registry.FieldEntry001;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry001, (ObjectVisitor) aia));
        entry = registry.FieldEntry125;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry125, (ObjectVisitor) aeu));
        entry = registry.FieldEntry042;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry042, (ObjectVisitor) aez));
        entry = registry.FieldEntry083;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry083, (ObjectVisitor) abz));
        entry = registry.FieldEntry158;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry158, (ObjectVisitor) agv));
        entry = registry.FieldEntry104;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry104, (ObjectVisitor) adg));
        entry = registry.FieldEntry118;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry118, (ObjectVisitor) acx));
        entry = registry.FieldEntry141;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry141, (ObjectVisitor) ais));
        entry = registry.FieldEntry210;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry210, (ObjectVisitor) acz));
        entry = registry.FieldEntry095;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry095, (ObjectVisitor) acc));
        entry = registry.FieldEntry162;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry162, (ObjectVisitor) ahl));
        entry = registry.FieldEntry180;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry180, (ObjectVisitor) afg));
        entry = registry.FieldEntry008;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry008, (ObjectVisitor) PushCurrentObject));
        entry = registry.FieldEntry058;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry058, (ObjectVisitor) acy));
        entry = registry.FieldEntry110;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry110, (ObjectVisitor) ahz));
        entry = registry.FieldEntry004;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry004, (ObjectVisitor) adl));
        entry = registry.FieldEntry172;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry172, (ObjectVisitor) agy));
        entry = registry.FieldEntry102;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry102, (ObjectVisitor) ach));
        entry = registry.FieldEntry157;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry157, (ObjectVisitor) abx));
        entry = registry.FieldEntry077;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry077, (ObjectVisitor) aha));
        entry = registry.FieldEntry028;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry028, (ObjectVisitor) aei));
        entry = registry.FieldEntry124;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry124, (ObjectVisitor) aib));
        entry = registry.FieldEntry065;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry065, (ObjectVisitor) aev));
        entry = registry.FieldEntry098;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry098, (ObjectVisitor) ApplyPendingOperation));
        entry = registry.FieldEntry018;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry018, (ObjectVisitor) aej));
        entry = registry.FieldEntry119;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry119, (ObjectVisitor) PushObjectReference));
        entry = registry.FieldEntry197;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry197, (ObjectVisitor) aic));
        entry = registry.FieldEntry145;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry145, (ObjectVisitor) agh));
        entry = registry.FieldEntry038;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry038, (ObjectVisitor) agl));
        entry = registry.FieldEntry106;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry106, (ObjectVisitor) aec));
        entry = registry.FieldEntry190;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry190, (ObjectVisitor) aiw));
        entry = registry.FieldEntry099;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry099, (ObjectVisitor) aea));
        entry = registry.FieldEntry033;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry033, (ObjectVisitor) air));
        entry = registry.FieldEntry056;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry056, (ObjectVisitor) abt));
        entry = registry.FieldEntry037;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry037, (ObjectVisitor) acj));
        entry = registry.FieldEntry147;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry147, (ObjectVisitor) ahn));
        entry = registry.FieldEntry176;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry176, (ObjectVisitor) aih));
        entry = registry.FieldEntry185;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry185, (ObjectVisitor) adz));
        entry = registry.FieldEntry130;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry130, (ObjectVisitor) abs));
        entry = registry.FieldEntry164;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry164, (ObjectVisitor) aee));
        entry = registry.FieldEntry012;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry012, (ObjectVisitor) ahx));
        entry = registry.FieldEntry207;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry207, (ObjectVisitor) aef));
        entry = registry.FieldEntry074;
        table.Add(entry.dim(), new OpcodeEntry(registry.FieldEntry074, (ObjectVisitor) afl));
        return table;
    }

    /// <summary>
    /// The operand is an IntVariant holding a field token, and the cast throws if it is any other
    /// value type. The stored value is popped and converted to the field's declared type before the
    /// write. Without the conversion, FieldInfo.SetValue rejects a mismatched value, for example an
    /// int for a long field. The null target is valid only because the resolved field is static.
    /// </summary>
    private static void StoreStaticField(MethodBridge vm, DynamicValue operand)
    {
        int token = ((IntVariant) operand).GetValue();
        System.Reflection.FieldInfo field = vm.eky(token);
        DynamicValue converted = DynamicValue.CreateFor(vm.ekk().GetRawValue(), field.FieldType);
        field.SetValue(null, converted.GetRawValue());
    }

    /// <summary>
    /// Pops one value, narrows it to short and pushes it back as an IntVariant. When checkOverflow
    /// is set, out-of-range input throws OverflowException. Otherwise the high bits are dropped, so
    /// 40000 becomes -25536. Type codes other than 16, 26, 15, 14 and 24 throw
    /// InvalidOperationException.
    /// </summary>
    private void ConvertAndPushInt16(bool checkOverflow)
    {
        DynamicValue value = this.ekk();
        int typeCode = value.GetTypeCode();
        short result;
        if (typeCode == 16)
        {
            if (checkOverflow)
                result = checked((short) ((IntVariant) value).GetValue());
            else
                result = (short) ((IntVariant) value).GetValue();

        }
        else if (typeCode == 26)
        {
            if (checkOverflow)
                result = checked((short) ((LongValue) value).Value());
            else
                result = (short) ((LongValue) value).Value();

        }
        else if (typeCode == 15)
        {
            // Goes through UInt64, so a negative underlying enum value makes Convert.ToUInt64
            // throw OverflowException, even on the unchecked path.
            if (checkOverflow)
                result = checked((short) Convert.ToUInt64((object) ((EnumValue) value).Value()));
            else
                result = (short) Convert.ToUInt64((object) ((EnumValue) value).Value());

        }
        else if (typeCode == 14)
        {
            if (checkOverflow)
                result = checked((short) ((DateValue) value).aus());
            else
                result = (short) ((DateValue) value).aus();

        }
        else
        {
            if (typeCode != 24)
                throw new InvalidOperationException();
            // A native integer is 4 bytes in a 32-bit process and 8 bytes in a 64-bit one. It is
            // cast through the matching width so the checked conversion tests the real value.
            if (4 == IntPtr.Size)
            {
                if (checkOverflow)
                    result = checked((short) (int) ((NativeIntValue) value).Value());
                else
                    result = (short) (int) ((NativeIntValue) value).Value();

            }
            else if (checkOverflow)
                result = checked((short) (long) ((NativeIntValue) value).Value());
            else
                result = (short) (long) ((NativeIntValue) value).Value();

        }

        IntVariant pushed = new IntVariant();
        pushed.SetValue(result);
        this.acg(pushed);
    }

    private static void PassValueThrough(MethodBridge vm, DynamicValue operand)
    {
        vm.acg(operand);
    }

    /// <summary>
    /// Pops two values. The first pop is the top of the stack, so it is the second operand. When
    /// acr reports false for the pair, execution continues at the UInt32 target carried in the
    /// operand. When it reports true, nothing further happens.
    /// </summary>
    private static void CheckAndRecordReference(MethodBridge vm, DynamicValue operand)
    {
        DynamicValue second = vm.ekk();
        if (!MethodBridge.acr(vm.ekk(), second))
        {
            uint target = ((UInt32Value) operand).Value();
            vm.abe(target);
        }
    }

    /// <summary>
    /// The stack holds array, index and value, pushed in that order, so they are popped in reverse.
    /// long and ulong arrays are written directly after conversion. Enum arrays pass their own
    /// element type on to abe. Every other element type goes through abe with typeof(long). A null
    /// array, or an index out of range, throws from the cast or the indexer.
    /// </summary>
    private static void StoreArrayElement(MethodBridge vm, DynamicValue operand)
    {
        object value = vm.ekk().GetRawValue();
        long index = vm.ekq();
        Array array = (Array) vm.ekk().GetRawValue();
        System.Type elementType = array.GetType().GetElementType();
        if (elementType == typeof(long))
        {
            DynamicValue converted = DynamicValue.CreateFor(value, typeof(long));
            ((long[]) array)[index] = (long) converted.GetRawValue();
        }
        else if (elementType == typeof(ulong))
        {
            DynamicValue converted = DynamicValue.CreateFor(value, typeof(ulong));
            ((ulong[]) array)[index] = (ulong) converted.GetRawValue();
        }
        else if (elementType.IsEnum)
        {
            vm.abe(elementType, value, index, array);
        }
        else
        {
            vm.abe(typeof(long), value, index, array);
        }
    }

    private static void PushBooleanTrue(MethodBridge vm, DynamicValue operand)
    {
        vm.aew(true);
    }

    private static void BreakIntoDebugger(MethodBridge vm, DynamicValue operand)
    {
        System.Diagnostics.Debugger.Break();
    }

    private static void PushUInt32Type(MethodBridge vm, DynamicValue operand)
    {
        vm.abg(typeof(uint));
    }

    /// <summary>
    /// The position from the reader is relative. baseOffset turns it into an absolute offset.
    /// </summary>
    private long GetCurrentPosition()
    {
        return reader.czj().__ne7b7c1f20e24da658e10f0ec() + baseOffset;
    }

    /// <summary>
    /// Throws instead of pushing null when there is no current object, so a missing instance is
    /// caught here rather than at a later member access.
    /// </summary>
    private static void PushCurrentObject(MethodBridge vm, DynamicValue operand)
    {
        if (vm.currentObject == null)
        {
            throw new InvalidOperationException();
        }

        vm.abg(vm.currentObject);
    }

    /// <summary>
    /// Kind 1 headers are resolved straight from the module, and the result is marked as not
    /// cacheable. Other headers name a declaring type and a field name, and the field is looked up
    /// by reflection. canCache is only ever cleared here, never set, so the caller's initial value
    /// stands otherwise.
    /// </summary>
    private System.Reflection.FieldInfo ResolveFieldInfo(int token, LayerHeader header, ref bool canCache)
    {
        if (header.Kind == 1)
        {
            canCache = false;
            return module.ResolveField(header.eoi());
        }

        LayerDescriptor descriptor = (LayerDescriptor) header.eoj();
        System.Type declaringType = this.abe(descriptor.Header.eoi(), false);
        // A field on a generic type belongs to one particular instantiation, so caching it could
        // reuse it for a different type argument.
        if (declaringType.IsGenericType)
        {
            canCache = false;
        }

        System.Reflection.BindingFlags flags = MethodBridge.elq(descriptor.eol());
        // Type.GetField returns null when no field matches the name and flags.
        return declaringType.GetField(descriptor.eok(), flags);
    }

    private static void PushBooleanFalse(MethodBridge vm, DynamicValue operand)
    {
        vm.acr(false);
    }

    /// <summary>
    /// True only for virtual methods whose declaring type is a strict base of the current frame's
    /// type. The same type does not count, because IsSubclassOf excludes equality.
    /// </summary>
    private bool IsVirtualCallOnSubclass(System.Reflection.MethodBase method)
    {
        if (!method.IsVirtual)
        {
            return false;
        }
        if (this.abe(frame.ems(), true).IsSubclassOf(method.DeclaringType))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Produces text such as "Ns.Type.Run(System.Int32 count, System.String name)". Parameter types
    /// are printed with Type.ToString.
    /// </summary>
    private static string BuildMethodSignature(System.Reflection.MethodBase method)
    {
        int index;
        System.Reflection.ParameterInfo[] parameters;
        string[] parts;
        System.Reflection.ParameterInfo parameter;
        System.Type declaringType = method.DeclaringType;
        parameters = method.GetParameters();
        parts = new string[parameters.Length];
        for (index = 0; index < parameters.Length; index++)
        {
            parameter = parameters[index];
            parts[index] = string.Format("{0} {1}", parameter.ParameterType, parameter.Name);
        }

        string joined = string.Join(", ", parts);
        return declaringType.FullName + "." + method.Name + "(" + joined + ")";
    }

    private static void PushTrueValues(MethodBridge vm, DynamicValue operand)
    {
        vm.acg(true, true);
    }

    /// <summary>
    /// Exits only when the state records that the lock was taken. Monitor.Exit throws
    /// SynchronizationLockException when the thread does not hold the lock.
    /// </summary>
    private void ExitMonitorIfLocked(ref MethodBridge.LockState state)
    {
        if (state.IsSet)
        {
            System.Threading.Monitor.Exit(MethodBridge.syncLock);
        }
    }

    /// <summary>
    /// A field that is not init-only is always writable. An init-only field may be written only
    /// from a constructor frame whose static-ness matches the field's, and only when the frame's
    /// type is exactly the field's declaring type. Constructors of derived types are refused.
    /// </summary>
    private bool IsFieldWritable(FieldDescriptor field)
    {
        if (!field.esc().IsInitOnly)
        {
            return true;
        }

        if (field.esc().IsStatic != frame.emu())
        {
            return false;
        }

        // The names are compared as the exact strings "ctor" and "cctor", so any other spelling is
        // treated as a non-constructor frame.
        if (frame.emr() != "ctor" && frame.emr() != "cctor")
        {
            return false;
        }

        return this.abe(frame.ems(), true) == field.esc().DeclaringType;
    }

    private static bool IsTransparentProxy(object instance)
    {
        return System.Runtime.Remoting.RemotingServices.IsTransparentProxy(instance);
    }

    /// <summary>
    /// Right is popped before left because it was pushed last. Swapping the two pops would reverse
    /// ordered comparisons.
    /// </summary>
    private void PushComparison(bool flag)
    {
        DynamicValue right = this.ekk();
        DynamicValue left = this.ekk();
        this.acg(MethodBridge.ach(left, right, flag));
    }

    /// <summary>
    /// The stream is stored before abe reads from it, so code reached from those calls sees the
    /// same input.
    /// </summary>
    private object DeserializeFromStream(System.IO.Stream input, int offset, object[] arguments, System.Type[] argumentTypes, System.Type[] genericTypes, object[] extraArguments)
    {
        stream = input;
        this.abe(input, (long) offset, (string) null);
        return this.abe(arguments, argumentTypes, genericTypes, extraArguments);
    }

    private void DeserializeFromStreamNamed(System.IO.Stream input, string name)
    {
        this.abe(input, 0L, name);
    }

    /// <summary>
    /// The byte operand indexes objects, so only slots 0 to 255 can be reached. An index past the
    /// end of objects throws.
    /// </summary>
    private static void PushObjectReference(MethodBridge vm, DynamicValue operand)
    {
        ByteValue2 index = (ByteValue2) operand;
        MethodBridge target = vm;
        ReferenceWrapper reference = new ReferenceWrapper();
        reference.SetPayload(vm.objects[(int) index.dlt()]);
        target.acg(reference);
    }

    private static void ApplyPendingOperation(MethodBridge vm, DynamicValue operand)
    {
        vm.ach();
    }

    private static void PushLiteralThree(MethodBridge vm, DynamicValue operand)
    {
        vm.abg(3);
    }

    /// <summary>
    /// Decodes one operand whose encoding is chosen by kind. Each case advances position by the
    /// number of bytes it takes from source, so position stays in step with the stream. Kind 12
    /// carries no payload, returns null and leaves position unchanged. Any kind outside 0 to 12
    /// throws.
    /// </summary>
    private DynamicValue ReadTypedValue(BinaryStreamReader source, byte kind)
    {
        switch (kind)
        {
            case 12:
                return null;
            case 11:
                position++;
                SignedByteValue signedByte = new SignedByteValue();
                signedByte.SetValue(source.erf());
                return signedByte;
            // Kinds 0 and 9 share the same 4-byte signed encoding, and both produce an IntVariant.
            case 0:
            case 9:
                position += 4u;
                return new IntVariant(source.czn());
            case 2:
                position += 8u;
                return new LongValue(source.erj());
            case 3:
            case 6:
                position++;
                ByteValue2 byteValue = new ByteValue2();
                byteValue.dlt(source.ere());
                return byteValue;
            case 1:
            case 4:
                position += 2u;
                UShortValue ushortValue = new UShortValue();
                ushortValue.SetValue(source.erm());
                return ushortValue;
            // This kind advances position by 4 bytes, not 2, so the encoded width for this kind is
            // 4 bytes.
            case 5:
                position += 4u;
                CharValue charValue = new CharValue();
                charValue.dai(source.ero());
                return charValue;
            case 8:
                position += 8u;
                DateValue dateValue = new DateValue();
                dateValue.aus(source.erp());
                return dateValue;
            case 10:
                position += 4u;
                UInt32Value uintValue = new UInt32Value();
                uintValue.Value(source.eri());
                return uintValue;
            // Layout is a 4-byte count followed by count 4-byte items. A negative count makes the
            // array allocation throw before anything is pushed.
            case 7:
            {
                int count = source.czn();

                IntVariant[] items = new IntVariant[count];
                for (int i = 0; i < count; i++)
                    items[i] = new IntVariant(source.czn());

                // The extra 1 accounts for the count field itself. For count = 3 this is (3 + 1) *
                // 4 = 16 bytes. It is added only after all items are read, so a read failure
                // part-way leaves position at its earlier value.
                position += (uint) ((count + 1) * 4);
                ArrayValue arrayValue = new ArrayValue();
                arrayValue.um((Array) items);
                return arrayValue;
            }
        }

        throw new Exception("Unknown type");
    }

    private static void PushInt64Type(MethodBridge vm, DynamicValue operand)
    {
        vm.acg(typeof(long));
    }

    private void SetElementOfType(System.Type elementType)
    {
        object value = ekk().GetRawValue();
        long index = ekq();
        Array array = (Array) ekk().GetRawValue();
        this.abe(elementType, value, index, array);
    }

    /// <summary>
    /// Assembly.FullName includes the version, culture and public key token, so the message shows
    /// the full identity, not only the version number.
    /// </summary>
    private static string FormatAssemblyMessage(string methodName, string message)
    {
        string version = typeof(MethodBridge).Assembly.FullName;
        return "The following exception has occurred while instrumenting the method " + methodName + ": " + message + "." + System.Environment.NewLine + System.Environment.NewLine + "CapLoader version: " + version + ".";
    }

    private static void PushEmptyValue(MethodBridge vm, DynamicValue operand)
    {
        vm.acg();
    }
}
