/*
 * Defines three protocol buffer message classes for the gRPC gateway. Two result packs share one
 * layout: a success flag, an error code string and a repeated list of entries. The entry type,
 * StgRsltInfo, pairs a device string with a JSON result string. Each class writes itself through
 * IBufferMessage.InternalWriteTo, sized beforehand by CalculateSize, and reads through
 * InternalMergeFrom, which switches on raw wire tags. The packs embed StgRsltInfo through a static
 * FieldCodec built on StgRsltInfo.Parser, so list elements are written and read by StgRsltInfo's
 * own methods. Default values (false, empty string, empty list) are left off the wire, and tags
 * the class does not recognise are kept and written back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Mivatix.GRPC {

#region Messages
public sealed partial class StgGM0_Pack : pb::IMessage<StgGM0_Pack>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared parser whose factory lambda creates a fresh StgGM0_Pack for every parse, so parsed
  /// instances never share state.
  /// </summary>
  private static readonly pb::MessageParser<StgGM0_Pack> _parser = new pb::MessageParser<StgGM0_Pack>(() => new StgGM0_Pack());
  /// <summary>
  /// Collects fields read from the wire whose tags the switch in InternalMergeFrom does not handle.
  /// It stays null until such a field arrives, so every direct use checks for null first.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<StgGM0_Pack> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 5 must match this message's position in the reflection descriptor's message list.
    // StgExec_Pack and StgRsltInfo use 6 and 7, so reordering messages there shifts all three.
    get { return global::Mivatix.GRPC.GatewayGRpcReflection.Descriptor.MessageTypes[5]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgGM0_Pack() {
    // Partial hook with no body in this class; if no other part of the class implements it, the
    // call compiles away.
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgGM0_Pack(StgGM0_Pack other) : this() {
    isSuccess_ = other.isSuccess_;
    errorCode_ = other.errorCode_;
    // The list is cloned rather than shared, so adding to or clearing the copy's JsonRslts leaves
    // the source's list alone. The string can be shared because .NET strings are immutable.
    jsonRslts_ = other.jsonRslts_.Clone();
    // Unknown fields are cloned too, so the copy writes back the same unrecognised data as the
    // source.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgGM0_Pack Clone() {
    return new StgGM0_Pack(this);
  }

  /// <summary>Field number for the "IsSuccess" field.</summary>
  public const int IsSuccessFieldNumber = 1;
  /// <summary>
  /// Field 1. Its default is false, and false is never written, so a reader that finds no tag 8
  /// also ends up with false.
  /// </summary>
  private bool isSuccess_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool IsSuccess {
    get { return isSuccess_; }
    set {
      isSuccess_ = value;
    }
  }

  /// <summary>Field number for the "ErrorCode" field.</summary>
  public const int ErrorCodeFieldNumber = 2;
  private string errorCode_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string ErrorCode {
    get { return errorCode_; }
    set {
      // Null is rejected with ArgumentNullException. To clear the field, assign an empty string,
      // which is also the value that keeps it off the wire.
      errorCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "JsonRslts" field.</summary>
  public const int JsonRsltsFieldNumber = 3;
  /// <summary>
  /// Tag 26 is field 3 with wire type 2 (3 &lt;&lt; 3 | 2 = 26), the same value InternalMergeFrom
  /// switches on. The codec writes each element as a length-prefixed StgRsltInfo.
  /// </summary>
  private static readonly pb::FieldCodec<global::Mivatix.GRPC.StgRsltInfo> _repeated_jsonRslts_codec
      = pb::FieldCodec.ForMessage(26, global::Mivatix.GRPC.StgRsltInfo.Parser);
  private readonly pbc::RepeatedField<global::Mivatix.GRPC.StgRsltInfo> jsonRslts_ = new pbc::RepeatedField<global::Mivatix.GRPC.StgRsltInfo>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::RepeatedField<global::Mivatix.GRPC.StgRsltInfo> JsonRslts {
    // Getter only: callers fill or clear the list in place. Outside the copy constructor the
    // readonly field keeps one list instance for the object's lifetime.
    get { return jsonRslts_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    // A null argument, or one of another type, becomes null through "as", and the typed overload
    // returns false for null.
    return Equals(other as StgGM0_Pack);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(StgGM0_Pack other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (IsSuccess != other.IsSuccess) return false;
    if (ErrorCode != other.ErrorCode) return false;
    // RepeatedField equality compares counts and then the elements in order, so the same results
    // in a different order make two packs unequal.
    if(!jsonRslts_.Equals(other.jsonRslts_)) return false;
    // Unknown fields count too, so packs with equal known fields but different unrecognised data
    // compare unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Default values are skipped so that the hash agrees with Equals. The remaining parts are
    // combined by XOR, starting from 1.
    if (IsSuccess != false) hash ^= IsSuccess.GetHashCode();
    if (ErrorCode.Length != 0) hash ^= ErrorCode.GetHashCode();
    hash ^= jsonRslts_.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    // Produces the JSON diagnostic form, meant for logs and debugging rather than as a wire
    // format.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Goes through the library's buffer path, which ends in InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Tag 8 is field 1 as a varint (1 << 3 | 0 = 8).
    if (IsSuccess != false) {
      output.WriteRawTag(8);
      output.WriteBool(IsSuccess);
    }
    if (ErrorCode.Length != 0) {
      // Tag 18 is field 2, length-delimited (2 << 3 | 2 = 18).
      output.WriteRawTag(18);
      output.WriteString(ErrorCode);
    }
    // Writes one tag-26 record per element and nothing for an empty list.
    jsonRslts_.WriteTo(ref output, _repeated_jsonRslts_codec);
    if (_unknownFields != null) {
      // Unknown fields go last, after the known fields in field-number order.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (IsSuccess != false) {
      // One tag byte plus one byte for the bool varint.
      size += 1 + 1;
    }
    if (ErrorCode.Length != 0) {
      // ComputeStringSize counts the length prefix plus the UTF-8 bytes. For example, IsSuccess
      // true and ErrorCode "E1" give 2 + 1 + (1 + 2) = 6 bytes before the list.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ErrorCode);
    }
    // Each element adds a tag byte, its length prefix and its own CalculateSize. An StgRsltInfo
    // holding only JsonRslt "{}" is 4 bytes, so it adds 1 + 1 + 4 = 6 here.
    size += jsonRslts_.CalculateSize(_repeated_jsonRslts_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(StgGM0_Pack other) {
    // Merging null is a no-op rather than an error.
    if (other == null) {
      return;
    }
    // Only non-default source values overwrite. A source with IsSuccess false cannot reset a true
    // flag, and an empty ErrorCode keeps the current one.
    if (other.IsSuccess != false) {
      IsSuccess = other.IsSuccess;
    }
    if (other.ErrorCode.Length != 0) {
      ErrorCode = other.ErrorCode;
    }
    // Lists are appended, not replaced, so merging the same pack twice doubles its results.
    jsonRslts_.Add(other.jsonRslts_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Reads through the same buffer path, which ends in InternalMergeFrom below.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
    // loop. Fields may arrive in any order or repeat, and a later scalar overwrites an earlier
    // one.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Unknown tags are stored rather than failing the parse. This includes a known field
          // number sent with another wire type, such as field 1 as tag 10.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          IsSuccess = input.ReadBool();
          break;
        }
        case 18: {
          ErrorCode = input.ReadString();
          break;
        }
        case 26: {
          // Each tag-26 occurrence carries one StgRsltInfo, appended in arrival order.
          jsonRslts_.AddEntriesFrom(ref input, _repeated_jsonRslts_codec);
          break;
        }
      }
    }
  }
}

public sealed partial class StgExec_Pack : pb::IMessage<StgExec_Pack>
    , pb::IBufferMessage
{
  /// <summary>
  /// Same fields, tags and logic as StgGM0_Pack, so bytes written by one parse as the other. As
  /// separate types, however, neither can be passed where the other is expected.
  /// </summary>
  private static readonly pb::MessageParser<StgExec_Pack> _parser = new pb::MessageParser<StgExec_Pack>(() => new StgExec_Pack());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<StgExec_Pack> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 6 in the descriptor's message list; it must stay in step with the message order there.
    get { return global::Mivatix.GRPC.GatewayGRpcReflection.Descriptor.MessageTypes[6]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgExec_Pack() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgExec_Pack(StgExec_Pack other) : this() {
    isSuccess_ = other.isSuccess_;
    errorCode_ = other.errorCode_;
    // Separate list for the copy, as in StgGM0_Pack.
    jsonRslts_ = other.jsonRslts_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgExec_Pack Clone() {
    return new StgExec_Pack(this);
  }

  /// <summary>Field number for the "IsSuccess" field.</summary>
  public const int IsSuccessFieldNumber = 1;
  private bool isSuccess_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool IsSuccess {
    get { return isSuccess_; }
    set {
      isSuccess_ = value;
    }
  }

  /// <summary>Field number for the "ErrorCode" field.</summary>
  public const int ErrorCodeFieldNumber = 2;
  private string errorCode_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string ErrorCode {
    get { return errorCode_; }
    set {
      // Rejects null, so use an empty string for "no error code".
      errorCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "JsonRslts" field.</summary>
  public const int JsonRsltsFieldNumber = 3;
  /// <summary>
  /// Tag 26 here must equal the case 26 in InternalMergeFrom and field number 3.
  /// </summary>
  private static readonly pb::FieldCodec<global::Mivatix.GRPC.StgRsltInfo> _repeated_jsonRslts_codec
      = pb::FieldCodec.ForMessage(26, global::Mivatix.GRPC.StgRsltInfo.Parser);
  private readonly pbc::RepeatedField<global::Mivatix.GRPC.StgRsltInfo> jsonRslts_ = new pbc::RepeatedField<global::Mivatix.GRPC.StgRsltInfo>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::RepeatedField<global::Mivatix.GRPC.StgRsltInfo> JsonRslts {
    get { return jsonRslts_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as StgExec_Pack);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(StgExec_Pack other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (IsSuccess != other.IsSuccess) return false;
    if (ErrorCode != other.ErrorCode) return false;
    // List order matters for equality.
    if(!jsonRslts_.Equals(other.jsonRslts_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Defaults are skipped to stay consistent with Equals.
    if (IsSuccess != false) hash ^= IsSuccess.GetHashCode();
    if (ErrorCode.Length != 0) hash ^= ErrorCode.GetHashCode();
    hash ^= jsonRslts_.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (IsSuccess != false) {
      output.WriteRawTag(8);
      output.WriteBool(IsSuccess);
    }
    if (ErrorCode.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(ErrorCode);
    }
    jsonRslts_.WriteTo(ref output, _repeated_jsonRslts_codec);
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (IsSuccess != false) {
      // Tag byte plus one-byte bool.
      size += 1 + 1;
    }
    if (ErrorCode.Length != 0) {
      // Tag byte plus length prefix plus UTF-8 bytes of the code.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ErrorCode);
    }
    size += jsonRslts_.CalculateSize(_repeated_jsonRslts_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(StgExec_Pack other) {
    if (other == null) {
      return;
    }
    // A false or empty source value leaves the current value unchanged.
    if (other.IsSuccess != false) {
      IsSuccess = other.IsSuccess;
    }
    if (other.ErrorCode.Length != 0) {
      ErrorCode = other.ErrorCode;
    }
    // Appends the source's results after the existing ones.
    jsonRslts_.Add(other.jsonRslts_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Unrecognised tags are kept so a re-serialised pack carries them forward.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          IsSuccess = input.ReadBool();
          break;
        }
        case 18: {
          ErrorCode = input.ReadString();
          break;
        }
        case 26: {
          // One embedded StgRsltInfo per tag-26 record.
          jsonRslts_.AddEntriesFrom(ref input, _repeated_jsonRslts_codec);
          break;
        }
      }
    }
  }
}

public sealed partial class StgRsltInfo : pb::IMessage<StgRsltInfo>
    , pb::IBufferMessage
{
  /// <summary>
  /// Also used by both packs' list codecs to parse each embedded element.
  /// </summary>
  private static readonly pb::MessageParser<StgRsltInfo> _parser = new pb::MessageParser<StgRsltInfo>(() => new StgRsltInfo());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<StgRsltInfo> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 7 in the descriptor's message list; it must stay in step with the message order there.
    get { return global::Mivatix.GRPC.GatewayGRpcReflection.Descriptor.MessageTypes[7]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgRsltInfo() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgRsltInfo(StgRsltInfo other) : this() {
    deviceIp_ = other.deviceIp_;
    // Both fields are strings, so apart from the unknown fields the copy needs no deeper cloning.
    jsonRslt_ = other.jsonRslt_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public StgRsltInfo Clone() {
    return new StgRsltInfo(this);
  }

  /// <summary>Field number for the "DeviceIP" field.</summary>
  public const int DeviceIpFieldNumber = 1;
  /// <summary>
  /// Field 1, length-delimited. The empty string is its default and is not written.
  /// </summary>
  private string deviceIp_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string DeviceIp {
    get { return deviceIp_; }
    set {
      // Null is rejected, and an empty string clears the field.
      deviceIp_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "JsonRslt" field.</summary>
  public const int JsonRsltFieldNumber = 2;
  private string jsonRslt_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string JsonRslt {
    get { return jsonRslt_; }
    set {
      // Null is rejected. The value is stored as given; nothing here checks that it is valid JSON.
      jsonRslt_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as StgRsltInfo);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(StgRsltInfo other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Ordinal string comparison, so values differing only in case are unequal.
    if (DeviceIp != other.DeviceIp) return false;
    if (JsonRslt != other.JsonRslt) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Empty strings are skipped so that the hash matches Equals.
    if (DeviceIp.Length != 0) hash ^= DeviceIp.GetHashCode();
    if (JsonRslt.Length != 0) hash ^= JsonRslt.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (DeviceIp.Length != 0) {
      // Tag 10 is field 1, length-delimited (1 << 3 | 2 = 10). It differs from the packs' tag 8
      // because this field 1 is a string, not a bool.
      output.WriteRawTag(10);
      output.WriteString(DeviceIp);
    }
    if (JsonRslt.Length != 0) {
      // Tag 18 is field 2, length-delimited, the same number the packs use for ErrorCode.
      output.WriteRawTag(18);
      output.WriteString(JsonRslt);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (DeviceIp.Length != 0) {
      // Tag byte plus length prefix plus UTF-8 bytes. With DeviceIp empty and JsonRslt "{}", the
      // total is 0 + 1 + (1 + 2) = 4.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceIp);
    }
    if (JsonRslt.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(JsonRslt);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(StgRsltInfo other) {
    if (other == null) {
      return;
    }
    if (other.DeviceIp.Length != 0) {
      DeviceIp = other.DeviceIp;
    }
    // An empty source string never erases a value already set.
    if (other.JsonRslt.Length != 0) {
      JsonRslt = other.JsonRslt;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Unknown tags are preserved, so an element parsed and rewritten keeps them.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // A repeated tag 10 replaces the earlier value; the last one read wins.
          DeviceIp = input.ReadString();
          break;
        }
        case 18: {
          JsonRslt = input.ReadString();
          break;
        }
      }
    }
  }
}

#endregion

}

#endregion Designer generated code
