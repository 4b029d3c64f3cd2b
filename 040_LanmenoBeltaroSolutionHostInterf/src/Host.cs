/*
 * Defines three protobuf messages for the solution host. StartSolutionRequest carries file and
 * folder paths, a log level, an auto-start flag and two lists of service names.
 * StartSolutionResponse carries a single Recompiled flag, and RefreshSettingValuesResponse carries
 * a list of Setting messages. In each class, properties back private fields, and WriteTo and
 * CalculateSize walk the fields in field-number order, leaving out default values. Parsing reads
 * wire tags back into those fields, and any tag a class does not recognize is kept in
 * _unknownFields so it survives a parse-and-write round trip.
 */
#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces {
  #region Messages
  /// <summary>
  /// The debugger shows the JSON text from ToString. Strings default to empty, Level to its zero
  /// value, AutoStartServices to false and both lists to empty, and every one of these defaults is
  /// left off the wire.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class StartSolutionRequest : pb::IMessage<StartSolutionRequest>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory builds an empty instance that parsing then fills through
    /// InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<StartSolutionRequest> _parser = new pb::MessageParser<StartSolutionRequest>(() => new StartSolutionRequest());
    /// <summary>
    /// Holds input fields whose tags this class does not know. It stays null until the first such
    /// field arrives, which is why every use checks for null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    public static pb::MessageParser<StartSolutionRequest> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Position 1 in HostReflection's message list; if that list is reordered, this index must
      // follow or the wrong descriptor is returned.
      get { return global::Lanmeno.Beltaro.SolutionHost.Interfaces.HostReflection.Descriptor.MessageTypes[1]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    public StartSolutionRequest() {
    }

    /// <summary>
    /// Strings are immutable and can be shared, while both lists are cloned so that adding to the
    /// copy's lists leaves the original's lists unchanged.
    /// </summary>
    public StartSolutionRequest(StartSolutionRequest other) : this() {
      solutionFilePath_ = other.solutionFilePath_;
      settingsFilePath_ = other.settingsFilePath_;
      binFolderPath_ = other.binFolderPath_;
      logFolderPath_ = other.logFolderPath_;
      metricsFolderPath_ = other.metricsFolderPath_;
      packagesFolderPath_ = other.packagesFolderPath_;
      level_ = other.level_;
      activeServices_ = other.activeServices_.Clone();
      autoStartServices_ = other.autoStartServices_;
      currentServices_ = other.currentServices_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public StartSolutionRequest Clone() {
      return new StartSolutionRequest(this);
    }

    public const int SolutionFilePathFieldNumber = 1;
    private string solutionFilePath_ = "";
    public string SolutionFilePath {
      get { return solutionFilePath_; }
      set {
        // CheckNotNull throws on null in each string setter, so these properties are never null;
        // the .Length checks in GetHashCode, InternalWriteTo, CalculateSize and MergeFrom rely on
        // that.
        solutionFilePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int SettingsFilePathFieldNumber = 2;
    private string settingsFilePath_ = "";
    public string SettingsFilePath {
      get { return settingsFilePath_; }
      set {
        settingsFilePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int BinFolderPathFieldNumber = 3;
    private string binFolderPath_ = "";
    public string BinFolderPath {
      get { return binFolderPath_; }
      set {
        binFolderPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int LogFolderPathFieldNumber = 4;
    private string logFolderPath_ = "";
    public string LogFolderPath {
      get { return logFolderPath_; }
      set {
        logFolderPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int MetricsFolderPathFieldNumber = 5;
    private string metricsFolderPath_ = "";
    public string MetricsFolderPath {
      get { return metricsFolderPath_; }
      set {
        metricsFolderPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int PackagesFolderPathFieldNumber = 6;
    private string packagesFolderPath_ = "";
    public string PackagesFolderPath {
      get { return packagesFolderPath_; }
      set {
        packagesFolderPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int LevelFieldNumber = 7;
    /// <summary>
    /// Zero is the enum default and is never written. A value read from input that matches no named
    /// member is still kept as its integer.
    /// </summary>
    private global::Lanmeno.Beltaro.SolutionHost.Interfaces.LogLevel level_ = 0;
    public global::Lanmeno.Beltaro.SolutionHost.Interfaces.LogLevel Level {
      get { return level_; }
      set {
        level_ = value;
      }
    }

    public const int ActiveServicesFieldNumber = 8;
    /// <summary>
    /// 66 is the tag for field 8 as a length-delimited value: (8 &lt;&lt; 3) | 2. Each list entry
    /// is written as its own tagged string.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_activeServices_codec
        = pb::FieldCodec.ForString(66);
    private readonly pbc::RepeatedField<string> activeServices_ = new pbc::RepeatedField<string>();
    public pbc::RepeatedField<string> ActiveServices {
      get { return activeServices_; }
    }

    public const int AutoStartServicesFieldNumber = 9;
    private bool autoStartServices_;
    public bool AutoStartServices {
      get { return autoStartServices_; }
      set {
        autoStartServices_ = value;
      }
    }

    public const int CurrentServicesFieldNumber = 10;
    /// <summary>
    /// 82 is (10 &lt;&lt; 3) | 2, the tag for field 10 as a length-delimited value.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_currentServices_codec
        = pb::FieldCodec.ForString(82);
    private readonly pbc::RepeatedField<string> currentServices_ = new pbc::RepeatedField<string>();
    public pbc::RepeatedField<string> CurrentServices {
      get { return currentServices_; }
    }

    public override bool Equals(object other) {
      return Equals(other as StartSolutionRequest);
    }

    /// <summary>
    /// Compares every field in turn. Lists compare element by element and order matters, so
    /// ["a","b"] does not equal ["b","a"]. Unknown fields also take part, so two messages that
    /// differ only in unrecognized input are not equal.
    /// </summary>
    public bool Equals(StartSolutionRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (SolutionFilePath != other.SolutionFilePath) return false;
      if (SettingsFilePath != other.SettingsFilePath) return false;
      if (BinFolderPath != other.BinFolderPath) return false;
      if (LogFolderPath != other.LogFolderPath) return false;
      if (MetricsFolderPath != other.MetricsFolderPath) return false;
      if (PackagesFolderPath != other.PackagesFolderPath) return false;
      if (Level != other.Level) return false;
      if(!activeServices_.Equals(other.activeServices_)) return false;
      if (AutoStartServices != other.AutoStartServices) return false;
      if(!currentServices_.Equals(other.currentServices_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      // Fields holding their default are skipped, which stays consistent with Equals because two
      // defaults are always equal. XOR makes the result independent of the order in which fields
      // are combined.
      int hash = 1;
      if (SolutionFilePath.Length != 0) hash ^= SolutionFilePath.GetHashCode();
      if (SettingsFilePath.Length != 0) hash ^= SettingsFilePath.GetHashCode();
      if (BinFolderPath.Length != 0) hash ^= BinFolderPath.GetHashCode();
      if (LogFolderPath.Length != 0) hash ^= LogFolderPath.GetHashCode();
      if (MetricsFolderPath.Length != 0) hash ^= MetricsFolderPath.GetHashCode();
      if (PackagesFolderPath.Length != 0) hash ^= PackagesFolderPath.GetHashCode();
      if (Level != 0) hash ^= Level.GetHashCode();
      hash ^= activeServices_.GetHashCode();
      if (AutoStartServices != false) hash ^= AutoStartServices.GetHashCode();
      hash ^= currentServices_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Goes through the stream's raw-message path, which ends up in InternalWriteTo below.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is (field << 3) | wire type. Here 10 is field 1 length-delimited, 56 is field 7
      // as a varint, and 72 is field 9 as a varint. A field holding its default writes nothing at
      // all, not even its tag.
      if (SolutionFilePath.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(SolutionFilePath);
      }
      if (SettingsFilePath.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(SettingsFilePath);
      }
      if (BinFolderPath.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(BinFolderPath);
      }
      if (LogFolderPath.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(LogFolderPath);
      }
      if (MetricsFolderPath.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(MetricsFolderPath);
      }
      if (PackagesFolderPath.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(PackagesFolderPath);
      }
      if (Level != 0) {
        output.WriteRawTag(56);
        output.WriteEnum((int) Level);
      }
      // Writes one tag-66 entry per list element; an empty list writes nothing.
      activeServices_.WriteTo(ref output, _repeated_activeServices_codec);
      if (AutoStartServices != false) {
        output.WriteRawTag(72);
        output.WriteBool(AutoStartServices);
      }
      currentServices_.WriteTo(ref output, _repeated_currentServices_codec);
      // Unrecognized input is written back after the known fields, so it is kept but lands at the
      // end.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      // Each present string costs one tag byte plus its length prefix and UTF-8 bytes; for a
      // SolutionFilePath of "a.sln" that is 1 + 1 + 5 = 7. A single tag byte suffices because
      // every field number here is below 16.
      if (SolutionFilePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SolutionFilePath);
      }
      if (SettingsFilePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SettingsFilePath);
      }
      if (BinFolderPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(BinFolderPath);
      }
      if (LogFolderPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LogFolderPath);
      }
      if (MetricsFolderPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(MetricsFolderPath);
      }
      if (PackagesFolderPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PackagesFolderPath);
      }
      if (Level != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Level);
      }
      size += activeServices_.CalculateSize(_repeated_activeServices_codec);
      if (AutoStartServices != false) {
        // One tag byte plus one byte for the bool's varint.
        size += 1 + 1;
      }
      size += currentServices_.CalculateSize(_repeated_currentServices_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// A non-default value in other overwrites the one here, but an empty string or false in other
    /// never clears a value already set. The lists append, so a service name present in both ends
    /// up twice.
    /// </summary>
    public void MergeFrom(StartSolutionRequest other) {
      if (other == null) {
        return;
      }
      if (other.SolutionFilePath.Length != 0) {
        SolutionFilePath = other.SolutionFilePath;
      }
      if (other.SettingsFilePath.Length != 0) {
        SettingsFilePath = other.SettingsFilePath;
      }
      if (other.BinFolderPath.Length != 0) {
        BinFolderPath = other.BinFolderPath;
      }
      if (other.LogFolderPath.Length != 0) {
        LogFolderPath = other.LogFolderPath;
      }
      if (other.MetricsFolderPath.Length != 0) {
        MetricsFolderPath = other.MetricsFolderPath;
      }
      if (other.PackagesFolderPath.Length != 0) {
        PackagesFolderPath = other.PackagesFolderPath;
      }
      if (other.Level != 0) {
        Level = other.Level;
      }
      activeServices_.Add(other.activeServices_);
      if (other.AutoStartServices != false) {
        AutoStartServices = other.AutoStartServices;
      }
      currentServices_.Add(other.currentServices_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Goes through the stream's raw-message path, which ends up in InternalMergeFrom below.
    /// </summary>
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads tags until ReadTag returns 0 at the end of input. A scalar field that appears more
      // than once is overwritten, so the last occurrence wins, while list tags append.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Tags without a case here are stored rather than dropped, so fields from other schema
            // versions are preserved.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            SolutionFilePath = input.ReadString();
            break;
          }
          case 18: {
            SettingsFilePath = input.ReadString();
            break;
          }
          case 26: {
            BinFolderPath = input.ReadString();
            break;
          }
          case 34: {
            LogFolderPath = input.ReadString();
            break;
          }
          case 42: {
            MetricsFolderPath = input.ReadString();
            break;
          }
          case 50: {
            PackagesFolderPath = input.ReadString();
            break;
          }
          case 56: {
            // Assigned straight to the field instead of through the setter. The setter does no
            // checks, so the result is the same.
            level_ = (global::Lanmeno.Beltaro.SolutionHost.Interfaces.LogLevel) input.ReadEnum();
            break;
          }
          case 66: {
            // Adds the string that follows this tag; repeated 66 tags accumulate in arrival order.
            activeServices_.AddEntriesFrom(ref input, _repeated_activeServices_codec);
            break;
          }
          case 72: {
            AutoStartServices = input.ReadBool();
            break;
          }
          case 82: {
            currentServices_.AddEntriesFrom(ref input, _repeated_currentServices_codec);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Carries one flag, Recompiled. When it is false nothing is written for it, so a default
  /// response with no unknown fields serializes to zero bytes.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class StartSolutionResponse : pb::IMessage<StartSolutionResponse>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<StartSolutionResponse> _parser = new pb::MessageParser<StartSolutionResponse>(() => new StartSolutionResponse());
    private pb::UnknownFieldSet _unknownFields;

    public static pb::MessageParser<StartSolutionResponse> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Position 3 would be wrong here; this type sits at position 2 in HostReflection's message
      // list.
      get { return global::Lanmeno.Beltaro.SolutionHost.Interfaces.HostReflection.Descriptor.MessageTypes[2]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    public StartSolutionResponse() {
    }

    /// <summary>
    /// Only a bool and the unknown fields to copy, so the clone shares no mutable state with the
    /// original beyond what UnknownFieldSet.Clone produces.
    /// </summary>
    public StartSolutionResponse(StartSolutionResponse other) : this() {
      recompiled_ = other.recompiled_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public StartSolutionResponse Clone() {
      return new StartSolutionResponse(this);
    }

    public const int RecompiledFieldNumber = 1;
    private bool recompiled_;
    public bool Recompiled {
      get { return recompiled_; }
      set {
        recompiled_ = value;
      }
    }

    public override bool Equals(object other) {
      return Equals(other as StartSolutionResponse);
    }

    public bool Equals(StartSolutionResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Recompiled != other.Recompiled) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      // A false flag adds nothing to the hash, matching how Equals treats two default instances.
      if (Recompiled != false) hash ^= Recompiled.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Recompiled != false) {
        // Tag 8 is field 1 as a varint: (1 << 3) | 0.
        output.WriteRawTag(8);
        output.WriteBool(Recompiled);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (Recompiled != false) {
        // One tag byte plus one byte for the bool.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    public void MergeFrom(StartSolutionResponse other) {
      if (other == null) {
        return;
      }
      // Merging a false Recompiled cannot clear a true value already set here.
      if (other.Recompiled != false) {
        Recompiled = other.Recompiled;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Tag 8 sets Recompiled; a later tag 8 in the same input overrides an earlier one.
          case 8: {
            Recompiled = input.ReadBool();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Wraps a list of Setting messages under field 1. An empty list writes nothing, so an empty
  /// response serializes to no bytes apart from any unknown fields.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class RefreshSettingValuesResponse : pb::IMessage<RefreshSettingValuesResponse>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<RefreshSettingValuesResponse> _parser = new pb::MessageParser<RefreshSettingValuesResponse>(() => new RefreshSettingValuesResponse());
    private pb::UnknownFieldSet _unknownFields;

    public static pb::MessageParser<RefreshSettingValuesResponse> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Position 3 in HostReflection's message list.
      get { return global::Lanmeno.Beltaro.SolutionHost.Interfaces.HostReflection.Descriptor.MessageTypes[3]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    public RefreshSettingValuesResponse() {
    }

    public RefreshSettingValuesResponse(RefreshSettingValuesResponse other) : this() {
      // The list is cloned, so adding or removing entries on the copy leaves the original's list
      // unchanged.
      settings_ = other.settings_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public RefreshSettingValuesResponse Clone() {
      return new RefreshSettingValuesResponse(this);
    }

    public const int SettingsFieldNumber = 1;
    /// <summary>
    /// Tag 10 is field 1 length-delimited. Each Setting is written as this tag, a length prefix and
    /// its own bytes, and is read back through Setting.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting> _repeated_settings_codec
        = pb::FieldCodec.ForMessage(10, global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting.Parser);
    private readonly pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting> settings_ = new pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting>();
    public pbc::RepeatedField<global::Lanmeno.Beltaro.SolutionHost.Interfaces.Setting> Settings {
      get { return settings_; }
    }

    public override bool Equals(object other) {
      return Equals(other as RefreshSettingValuesResponse);
    }

    public bool Equals(RefreshSettingValuesResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The lists compare element by element in order, using each Setting's own equality.
      if(!settings_.Equals(other.settings_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      hash ^= settings_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      settings_.WriteTo(ref output, _repeated_settings_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      // Adds, for each Setting, one tag byte, its length prefix and its encoded size.
      size += settings_.CalculateSize(_repeated_settings_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    public void MergeFrom(RefreshSettingValuesResponse other) {
      if (other == null) {
        return;
      }
      // Appends other's settings after the ones already here; no duplicate check is made.
      settings_.Add(other.settings_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Each tag 10 adds one Setting parsed from the length-delimited bytes that follow, so
            // settings keep their order from the input.
            settings_.AddEntriesFrom(ref input, _repeated_settings_codec);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
