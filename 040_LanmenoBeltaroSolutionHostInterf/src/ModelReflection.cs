/*
 * Defines two protocol buffer message classes, Solution and ProcessOutcome, which carry a
 * solution's description and a process result in binary wire form. Each class pairs a shared
 * parser and a descriptor lookup into ModelReflection with the IBufferMessage methods. WriteTo
 * hands off to InternalWriteTo, MergeFrom(CodedInputStream) hands off to InternalMergeFrom, and
 * CalculateSize must count exactly the bytes InternalWriteTo emits. Scalar fields at their default
 * value are left off the wire, and repeated fields append during both parse and merge. Tags that
 * are not recognised are kept in _unknownFields and written back after the known fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Lanmeno.Beltaro.SolutionHost.Interfaces {

  #region Messages
  /// <summary>
  /// Holds one solution under field numbers 1 to 13: three strings, five lists of nested messages,
  /// two string lists, two flags and an error text. A new Solution starts with empty strings, empty
  /// lists and false flags. Those are exactly the values that are never written, so after a round
  /// trip an empty string cannot be told apart from one that was never set.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class Solution : pb::IMessage<Solution>
      , pb::IBufferMessage
  {    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<Solution> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 7 picks this message's entry in ModelReflection's descriptor list. It has to match
      // where Solution sits among the file's message types, or reflection and JSON formatting
      // would describe a different message.
      get { return global::Lanmeno.Beltaro.SolutionHost.Interfaces.ModelReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Backs Parser. Its factory builds a fresh Solution for every parse, so parsed messages never
    /// share lists or unknown-field state.
    /// </summary>
    private static readonly pb::MessageParser<Solution> _parser = new pb::MessageParser<Solution>(() => new Solution());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Solution() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Solution(Solution other) : this() {
      // Strings are immutable, so they are assigned directly. Each list is rebuilt with Clone, so
      // adding to or removing from the copy's lists leaves the source's lists as they were, and
      // the unknown fields are cloned as well.
      name_ = other.name_;
      filePath_ = other.filePath_;
      settingsFilePath_ = other.settingsFilePath_;
      settings_ = other.settings_.Clone();
      folders_ = other.folders_.Clone();
      customTypes_ = other.customTypes_.Clone();
      processes_ = other.processes_.Clone();
      services_ = other.services_.Clone();
      activeServices_ = other.activeServices_.Clone();
      isActive_ = other.isActive_;
      isRunning_ = other.isRunning_;
      errorMessage_ = other.errorMessage_;
      warnings_ = other.warnings_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Solution Clone() {
      return new Solution(this);
    }

    /// <summary>
    /// Strings start as "" rather than null, and the setter rejects null through CheckNotNull.
    /// Because of this, the Length checks in writing, sizing, hashing and merging never meet a
    /// null.
    /// </summary>
    private string name_ = "";
    /// <summary>Field number for the "Name" field.</summary>
    public const int NameFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name {
      get { return name_; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string filePath_ = "";
    /// <summary>Field number for the "FilePath" field.</summary>
    public const int FilePathFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string FilePath {
      get { return filePath_; }
      set {
        filePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string settingsFilePath_ = "";
    /// <summary>Field number for the "SettingsFilePath" field.</summary>
    public const int SettingsFilePathFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SettingsFilePath {
      get { return settingsFilePath_; }
      set {
        settingsFilePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// The list is readonly and exposed only through a getter, so callers change its contents in
    /// place. Parsing and merging append to it rather than replace it.
    /// </summary>
    private readonly pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting> settings_ = new pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting>();
    /// <summary>Field number for the "Settings" field.</summary>
    public const int SettingsFieldNumber = 4;
    /// <summary>
    /// Tag 34 is field 4 shifted left three bits, plus wire type 2 for length-delimited data: 4 × 8
    /// + 2 = 34. The same rule gives 42, 50, 58 and 66 for fields 5 to 8, and InternalMergeFrom
    /// switches on these same values.
    /// </summary>
    private static readonly pb::FieldCodec<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting> _repeated_settings_codec
        = pb::FieldCodec.ForMessage(34, global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting.Parser);
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting> Settings {
      get { return settings_; }
    }

    private readonly pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Folder> folders_ = new pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Folder>();
    /// <summary>Field number for the "Folders" field.</summary>
    public const int FoldersFieldNumber = 5;
    private static readonly pb::FieldCodec<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Folder> _repeated_folders_codec
        = pb::FieldCodec.ForMessage(42, global::Lanmeno.Beltaro.SolutionHost.Interfaces.Folder.Parser);
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Folder> Folders {
      get { return folders_; }
    }

    private readonly pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.CustomType> customTypes_ = new pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.CustomType>();
    /// <summary>Field number for the "CustomTypes" field.</summary>
    public const int CustomTypesFieldNumber = 6;
    private static readonly pb::FieldCodec<global::Lanmeno.Beltaro.SolutionHost.Interfaces.CustomType> _repeated_customTypes_codec
        = pb::FieldCodec.ForMessage(50, global::Lanmeno.Beltaro.SolutionHost.Interfaces.CustomType.Parser);
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.CustomType> CustomTypes {
      get { return customTypes_; }
    }

    private readonly pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Process> processes_ = new pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Process>();
    /// <summary>Field number for the "Processes" field.</summary>
    public const int ProcessesFieldNumber = 7;
    private static readonly pb::FieldCodec<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Process> _repeated_processes_codec
        = pb::FieldCodec.ForMessage(58, global::Lanmeno.Beltaro.SolutionHost.Interfaces.Process.Parser);
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Process> Processes {
      get { return processes_; }
    }

    private readonly pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Service> services_ = new pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Service>();
    /// <summary>Field number for the "Services" field.</summary>
    public const int ServicesFieldNumber = 8;
    private static readonly pb::FieldCodec<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Service> _repeated_services_codec
        = pb::FieldCodec.ForMessage(66, global::Lanmeno.Beltaro.SolutionHost.Interfaces.Service.Parser);
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Service> Services {
      get { return services_; }
    }

    /// <summary>
    /// Service names are kept as a plain string list. Nothing in this class checks that they match
    /// entries in Services.
    /// </summary>
    private readonly pbc::RepeatedField<string> activeServices_ = new pbc::RepeatedField<string>();
    /// <summary>Field number for the "ActiveServices" field.</summary>
    public const int ActiveServicesFieldNumber = 9;
    /// <summary>
    /// Tag 74 is field 9 with wire type 2 (9 × 8 + 2). Each name is written as its own tagged
    /// entry.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_activeServices_codec
        = pb::FieldCodec.ForString(74);
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> ActiveServices {
      get { return activeServices_; }
    }

    /// <summary>
    /// Flags default to false, and false is never written or merged. As a result, MergeFrom cannot
    /// switch a flag from true back to false.
    /// </summary>
    private bool isActive_;
    /// <summary>Field number for the "IsActive" field.</summary>
    public const int IsActiveFieldNumber = 10;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsActive {
      get { return isActive_; }
      set {
        isActive_ = value;
      }
    }

    private bool isRunning_;
    /// <summary>Field number for the "IsRunning" field.</summary>
    public const int IsRunningFieldNumber = 11;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsRunning {
      get { return isRunning_; }
      set {
        isRunning_ = value;
      }
    }

    /// <summary>
    /// An empty ErrorMessage counts as absent when writing, sizing, hashing and merging. Clearing
    /// it through a merge is therefore not possible.
    /// </summary>
    private string errorMessage_ = "";
    /// <summary>Field number for the "ErrorMessage" field.</summary>
    public const int ErrorMessageFieldNumber = 12;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ErrorMessage {
      get { return errorMessage_; }
      set {
        errorMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private readonly pbc::RepeatedField<string> warnings_ = new pbc::RepeatedField<string>();
    /// <summary>Field number for the "Warnings" field.</summary>
    public const int WarningsFieldNumber = 13;
    /// <summary>
    /// Tag 106 is field 13 with wire type 2 (13 × 8 + 2). It is the only tag in this class above
    /// 100, yet it still fits in one varint byte.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_warnings_codec
        = pb::FieldCodec.ForString(106);
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> Warnings {
      get { return warnings_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as Solution);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(Solution other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Name != other.Name) return false;
      if (FilePath != other.FilePath) return false;
      if (SettingsFilePath != other.SettingsFilePath) return false;
      if(!settings_.Equals(other.settings_)) return false;
      if(!folders_.Equals(other.folders_)) return false;
      if(!customTypes_.Equals(other.customTypes_)) return false;
      if(!processes_.Equals(other.processes_)) return false;
      if(!services_.Equals(other.services_)) return false;
      if(!activeServices_.Equals(other.activeServices_)) return false;
      if (IsActive != other.IsActive) return false;
      if (IsRunning != other.IsRunning) return false;
      if (ErrorMessage != other.ErrorMessage) return false;
      if(!warnings_.Equals(other.warnings_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each field's hash. Empty strings and false flags are skipped,
      // matching the values that Equals and the wire format treat as defaults. Lists are always
      // mixed in, since two empty lists hash alike.
      int hash = 1;
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (FilePath.Length != 0) hash ^= FilePath.GetHashCode();
      if (SettingsFilePath.Length != 0) hash ^= SettingsFilePath.GetHashCode();
      hash ^= settings_.GetHashCode();
      hash ^= folders_.GetHashCode();
      hash ^= customTypes_.GetHashCode();
      hash ^= processes_.GetHashCode();
      hash ^= services_.GetHashCode();
      hash ^= activeServices_.GetHashCode();
      if (IsActive != false) hash ^= IsActive.GetHashCode();
      if (IsRunning != false) hash ^= IsRunning.GetHashCode();
      if (ErrorMessage.Length != 0) hash ^= ErrorMessage.GetHashCode();
      hash ^= warnings_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as diagnostic JSON text; the DebuggerDisplay attribute on the class
      // shows this same text.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Goes through WriteRawMessage, which calls InternalWriteTo below with a WriteContext over
      // the stream.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes the fields in field-number order, each preceded by a one-byte tag. Tag 10 for Name
      // is field 1 with wire type 2 (1 × 8 + 2). Empty strings are skipped, so a Solution whose
      // only set field is FilePath = "a" writes just three bytes: 18, a length of 1, and the
      // character.
      if (Name.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Name);
      }
      if (FilePath.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(FilePath);
      }
      if (SettingsFilePath.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(SettingsFilePath);
      }
      // Each list writes one tag and value per element, so an empty list writes nothing.
      settings_.WriteTo(ref output, _repeated_settings_codec);
      folders_.WriteTo(ref output, _repeated_folders_codec);
      customTypes_.WriteTo(ref output, _repeated_customTypes_codec);
      processes_.WriteTo(ref output, _repeated_processes_codec);
      services_.WriteTo(ref output, _repeated_services_codec);
      activeServices_.WriteTo(ref output, _repeated_activeServices_codec);
      // Tag 80 is field 10 with wire type 0 (10 × 8 + 0), and tag 88 below follows the same rule
      // for field 11. A false flag is omitted, so only true ever appears on the wire.
      if (IsActive != false) {
        output.WriteRawTag(80);
        output.WriteBool(IsActive);
      }
      if (IsRunning != false) {
        output.WriteRawTag(88);
        output.WriteBool(IsRunning);
      }
      if (ErrorMessage.Length != 0) {
        output.WriteRawTag(98);
        output.WriteString(ErrorMessage);
      }
      warnings_.WriteTo(ref output, _repeated_warnings_codec);
      // Unrecognised fields kept from parsing are written last, after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // The result must add up to exactly the bytes InternalWriteTo produces, because it is used
      // to size buffers and length prefixes. Every tag in this class is below 128 and so takes one
      // varint byte, hence the leading 1. ComputeStringSize adds the length prefix and the UTF-8
      // bytes.
      int size = 0;
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (FilePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FilePath);
      }
      if (SettingsFilePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SettingsFilePath);
      }
      size += settings_.CalculateSize(_repeated_settings_codec);
      size += folders_.CalculateSize(_repeated_folders_codec);
      size += customTypes_.CalculateSize(_repeated_customTypes_codec);
      size += processes_.CalculateSize(_repeated_processes_codec);
      size += services_.CalculateSize(_repeated_services_codec);
      size += activeServices_.CalculateSize(_repeated_activeServices_codec);
      if (IsActive != false) {
        // One tag byte plus one byte for the varint-encoded true.
        size += 1 + 1;
      }
      if (IsRunning != false) {
        size += 1 + 1;
      }
      if (ErrorMessage.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ErrorMessage);
      }
      size += warnings_.CalculateSize(_repeated_warnings_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Solution other) {
      // A null source leaves this message unchanged. Non-empty strings and true flags overwrite,
      // while empty strings and false flags are ignored, and all lists are appended. For example,
      // merging A and then B gives B's non-default scalars, with list entries in A's order
      // followed by B's.
      if (other == null) {
        return;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.FilePath.Length != 0) {
        FilePath = other.FilePath;
      }
      if (other.SettingsFilePath.Length != 0) {
        SettingsFilePath = other.SettingsFilePath;
      }
      settings_.Add(other.settings_);
      folders_.Add(other.folders_);
      customTypes_.Add(other.customTypes_);
      processes_.Add(other.processes_);
      services_.Add(other.services_);
      activeServices_.Add(other.activeServices_);
      if (other.IsActive != false) {
        IsActive = other.IsActive;
      }
      if (other.IsRunning != false) {
        IsRunning = other.IsRunning;
      }
      if (other.ErrorMessage.Length != 0) {
        ErrorMessage = other.ErrorMessage;
      }
      warnings_.Add(other.warnings_);
      // Unknown fields from both messages are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads through ReadRawMessage, which drives InternalMergeFrom. Data read from the stream is
      // merged into the current values, not written over a cleared message.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. If a string or flag tag
      // appears more than once, each later value overwrites the earlier one, so the last one wins.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag not matched below is stored in _unknownFields rather than dropped, and
            // InternalWriteTo writes it back out. This includes a known field number that arrives
            // with a different wire type.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            Name = input.ReadString();
            break;
          }
          case 18: {
            FilePath = input.ReadString();
            break;
          }
          case 26: {
            SettingsFilePath = input.ReadString();
            break;
          }
          case 34: {
            // Each occurrence of tag 34 adds one Setting read by the codec, and entries build up
            // across the whole input.
            settings_.AddEntriesFrom(ref input, _repeated_settings_codec);
            break;
          }
          case 42: {
            folders_.AddEntriesFrom(ref input, _repeated_folders_codec);
            break;
          }
          case 50: {
            customTypes_.AddEntriesFrom(ref input, _repeated_customTypes_codec);
            break;
          }
          case 58: {
            processes_.AddEntriesFrom(ref input, _repeated_processes_codec);
            break;
          }
          case 66: {
            services_.AddEntriesFrom(ref input, _repeated_services_codec);
            break;
          }
          case 74: {
            activeServices_.AddEntriesFrom(ref input, _repeated_activeServices_codec);
            break;
          }
          case 80: {
            IsActive = input.ReadBool();
            break;
          }
          case 88: {
            IsRunning = input.ReadBool();
            break;
          }
          case 98: {
            ErrorMessage = input.ReadString();
            break;
          }
          case 106: {
            warnings_.AddEntriesFrom(ref input, _repeated_warnings_codec);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Reports how a process ended: a success flag, an optional Result text and an optional
  /// FailureInfo message. Unlike the strings in Solution, Result and FailureInfo use null to mean
  /// absent. An empty Result can therefore still be present and written.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ProcessOutcome : pb::IMessage<ProcessOutcome>
      , pb::IBufferMessage
  {    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProcessOutcome> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 8 must match this message's position among the file's message types, right after
      // Solution at index 7.
      get { return global::Lanmeno.Beltaro.SolutionHost.Interfaces.ModelReflection.Descriptor.MessageTypes[8]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    private static readonly pb::MessageParser<ProcessOutcome> _parser = new pb::MessageParser<ProcessOutcome>(() => new ProcessOutcome());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProcessOutcome() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProcessOutcome(ProcessOutcome other) : this() {
      // Result is set through the property, so it stays null when the source has none. FailureInfo
      // is cloned when present, which gives the copy its own nested message.
      didSucceed_ = other.didSucceed_;
      Result = other.Result;
      failureInfo_ = other.failureInfo_ != null ? other.failureInfo_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProcessOutcome Clone() {
      return new ProcessOutcome(this);
    }

    /// <summary>
    /// Result goes over the wire as a string wrapper message under tag 18 (field 2, wire type 2).
    /// The wrapper is what lets null, meaning absent, differ from an empty string.
    /// </summary>
    private static readonly pb::FieldCodec<string> _single_result_codec = pb::FieldCodec.ForClassWrapper<string>(18);
    private bool didSucceed_;
    /// <summary>Field number for the "DidSucceed" field.</summary>
    public const int DidSucceedFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool DidSucceed {
      get { return didSucceed_; }
      set {
        didSucceed_ = value;
      }
    }

    /// <summary>
    /// Stays null until it is set. The setter accepts null, which makes the field absent again so
    /// that it is not written.
    /// </summary>
    private string result_;
    /// <summary>Field number for the "Result" field.</summary>
    public const int ResultFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Result {
      get { return result_; }
      set {
        result_ = value;
      }
    }

    /// <summary>
    /// Null means no failure details; it is written and hashed only when set.
    /// </summary>
    private global::Lanmeno.Beltaro.SolutionHost.Interfaces.FailureInfo failureInfo_;
    /// <summary>Field number for the "FailureInfo" field.</summary>
    public const int FailureInfoFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Lanmeno.Beltaro.SolutionHost.Interfaces.FailureInfo FailureInfo {
      get { return failureInfo_; }
      set {
        failureInfo_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProcessOutcome);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProcessOutcome other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (DidSucceed != other.DidSucceed) return false;
      // Result compares null and "" as different values. FailureInfo uses object.Equals, so two
      // nulls are equal, while null against a value is not.
      if (Result != other.Result) return false;
      if (!object.Equals(FailureInfo, other.FailureInfo)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (DidSucceed != false) hash ^= DidSucceed.GetHashCode();
      // Result and FailureInfo contribute only when they are not null. This matches the presence
      // rule that Equals and the writer use.
      if (result_ != null) hash ^= Result.GetHashCode();
      if (failureInfo_ != null) hash ^= FailureInfo.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is field 1 with wire type 0. The Result codec writes tag 18 together with the
      // wrapped value, so an empty but non-null Result is still written.
      if (DidSucceed != false) {
        output.WriteRawTag(8);
        output.WriteBool(DidSucceed);
      }
      if (result_ != null) {
        _single_result_codec.WriteTagAndValue(ref output, Result);
      }
      if (failureInfo_ != null) {
        // Tag 26 is field 3, length-delimited. WriteMessage writes FailureInfo's size and then its
        // bytes.
        output.WriteRawTag(26);
        output.WriteMessage(FailureInfo);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (DidSucceed != false) {
        size += 1 + 1;
      }
      if (result_ != null) {
        // Counts the tag, the length prefix and the wrapped string together. Result "ok" gives 1
        // tag byte, 1 length byte and a 4-byte wrapper (inner tag, length and two characters),
        // which is 6 in all. An empty Result gives 2.
        size += _single_result_codec.CalculateSizeWithTag(Result);
      }
      if (failureInfo_ != null) {
        // One byte for tag 26, plus ComputeMessageSize, which already includes FailureInfo's
        // length prefix.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(FailureInfo);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProcessOutcome other) {
      // A null source leaves this message unchanged.
      if (other == null) {
        return;
      }
      if (other.DidSucceed != false) {
        DidSucceed = other.DidSucceed;
      }
      // Other's Result replaces ours only when ours is null or other's is non-empty. Merging ""
      // into "done" keeps "done", while merging "" into null sets "".
      if (other.result_ != null) {
        if (result_ == null || other.Result != "") {
          Result = other.Result;
        }
      }
      // FailureInfo is merged field by field into the existing one, which is created first if
      // needed. It is not replaced as a whole.
      if (other.failureInfo_ != null) {
        if (failureInfo_ == null) {
          FailureInfo = new global::Lanmeno.Beltaro.SolutionHost.Interfaces.FailureInfo();
        }
        FailureInfo.MergeFrom(other.FailureInfo);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            DidSucceed = input.ReadBool();
            break;
          }
          case 18: {
            // Applies the same rule as MergeFrom when tag 18 appears more than once: a later empty
            // value does not erase an earlier non-empty one.
            string value = _single_result_codec.Read(ref input);
            if (result_ == null || value != "") {
              Result = value;
            }
            break;
          }
          case 26: {
            // A repeated tag 26 merges into the FailureInfo that was already read. Its fields
            // combine, rather than the last occurrence winning as a whole.
            if (failureInfo_ == null) {
              FailureInfo = new global::Lanmeno.Beltaro.SolutionHost.Interfaces.FailureInfo();
            }
            input.ReadMessage(FailureInfo);
            break;
          }
        }
      }
    }
  }
  #endregion

}

#endregion Designer generated code
