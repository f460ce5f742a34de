/*
 * Defines two Google.Protobuf message classes. StreamToGateway carries four string header fields
 * and at most one of six nested payload messages. StgCheckConnection holds a single string and
 * serves as one of those payloads. Each class writes itself in InternalWriteTo, sizes itself in
 * CalculateSize, and parses in InternalMergeFrom, which the shared Parser or
 * MergeFrom(CodedInputStream) reaches through ReadRawMessage. The payload sits in one shared
 * object field, and a separate case enum records its type, so accessors, comparisons and writers
 * check that enum first. Warnings 0414 (private field assigned but unused) and 1591 (missing XML
 * doc comment) are turned off for the whole file.
 */
#pragma warning disable 0414, 1591
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace Mivatix.GRPC {
  #region Messages
  /// <summary>
  /// Envelope message: the four header strings are written only when non-empty, and the Data oneof
  /// holds a single payload, so assigning any payload property replaces whatever payload was there
  /// before.
  /// </summary>
  public sealed class StreamToGateway : pb::IMessage<StreamToGateway>, pb::IBufferMessage {
    /// <summary>
    /// Each case value equals the field number of its payload, so casting DataCase to int gives
    /// that field number; None (0) means no payload is set.
    /// </summary>
    public enum DataOneofCase {
      None = 0,
      Connection = 101,
      InfoPack = 111,
      ExchangeInfoRPack = 201,
      LicenseInfo = 301,
      Gm0Pack = 1001,
      ExecPack = 1002,
    }

    /// <summary>
    /// Shared parser; its factory gives each parse a fresh empty instance to merge into.
    /// </summary>
    private static readonly pb::MessageParser<StreamToGateway> _parser = new pb::MessageParser<StreamToGateway>(() => new StreamToGateway());
    /// <summary>
    /// Holds fields read with tags this class does not recognise; it stays null until the first
    /// such field arrives, and every use either checks for null or passes it to the library
    /// helpers.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<StreamToGateway> Parser { get { return _parser; } }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the descriptor up by position in the file descriptor's message list, so index 0 must
      // stay in step with the order of message definitions there.
      get { return global::Mivatix.GRPC.GatewayGRpcReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public StreamToGateway() {
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public StreamToGateway(StreamToGateway other) : this() {
      // Strings are immutable, so copying references is enough; only the active payload is
      // deep-copied through its own Clone below, so the copy shares no mutable payload with the
      // source.
      currTimetag_ = other.currTimetag_;
      gMsgId_ = other.gMsgId_;
      lMsgId_ = other.lMsgId_;
      command_ = other.command_;
      switch (other.DataCase) {
        case DataOneofCase.Connection:
          Connection = other.Connection.Clone();
          break;
        case DataOneofCase.InfoPack:
          InfoPack = other.InfoPack.Clone();
          break;
        case DataOneofCase.ExchangeInfoRPack:
          ExchangeInfoRPack = other.ExchangeInfoRPack.Clone();
          break;
        case DataOneofCase.LicenseInfo:
          LicenseInfo = other.LicenseInfo.Clone();
          break;
        case DataOneofCase.Gm0Pack:
          Gm0Pack = other.Gm0Pack.Clone();
          break;
        case DataOneofCase.ExecPack:
          ExecPack = other.ExecPack.Clone();
          break;
      }

      // Unknown fields are cloned too, so they survive the copy and are written again when the
      // copy is serialized.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public StreamToGateway Clone() {
      return new StreamToGateway(this);
    }

    /// <summary>Field number for the "CURR_TIMETAG" field.</summary>
    public const int CurrTimetagFieldNumber = 1;
    /// <summary>
    /// Defaults to empty rather than null; empty is treated as unset everywhere below, so it is
    /// neither written, hashed nor merged.
    /// </summary>
    private string currTimetag_ = "";
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string CurrTimetag {
      get { return currTimetag_; }
      set {
        // Null is rejected with an exception; assign an empty string to clear the field.
        currTimetag_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "G_MsgID" field.</summary>
    public const int GMsgIdFieldNumber = 2;
    private string gMsgId_ = "";
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string GMsgId {
      get { return gMsgId_; }
      set {
        gMsgId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "L_MsgID" field.</summary>
    public const int LMsgIdFieldNumber = 3;
    private string lMsgId_ = "";
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string LMsgId {
      get { return lMsgId_; }
      set {
        lMsgId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "command" field.</summary>
    public const int CommandFieldNumber = 4;
    private string command_ = "";
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Command {
      get { return command_; }
      set {
        command_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "Connection" field.</summary>
    public const int ConnectionFieldNumber = 101;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Mivatix.GRPC.StgCheckConnection Connection {
      // Returns null unless this payload is the active case, so reading a payload that isn't set
      // never fails the cast.
      get { return dataCase_ == DataOneofCase.Connection ? (global::Mivatix.GRPC.StgCheckConnection) data_ : null; }
      set {
        data_ = value;
        // Setting a value makes this the active case and drops any other payload; setting null
        // clears the oneof entirely, even if a different payload was active.
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.Connection;
      }
    }

    /// <summary>Field number for the "InfoPack" field.</summary>
    public const int InfoPackFieldNumber = 111;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Mivatix.GRPC.StgLocalInfoPack InfoPack {
      get { return dataCase_ == DataOneofCase.InfoPack ? (global::Mivatix.GRPC.StgLocalInfoPack) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.InfoPack;
      }
    }

    /// <summary>Field number for the "ExchangeInfoRPack" field.</summary>
    public const int ExchangeInfoRPackFieldNumber = 201;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Mivatix.GRPC.StgExchange_Pack ExchangeInfoRPack {
      get { return dataCase_ == DataOneofCase.ExchangeInfoRPack ? (global::Mivatix.GRPC.StgExchange_Pack) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.ExchangeInfoRPack;
      }
    }

    /// <summary>Field number for the "LicenseInfo" field.</summary>
    public const int LicenseInfoFieldNumber = 301;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Mivatix.GRPC.StgLicenseInfo LicenseInfo {
      get { return dataCase_ == DataOneofCase.LicenseInfo ? (global::Mivatix.GRPC.StgLicenseInfo) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.LicenseInfo;
      }
    }

    /// <summary>Field number for the "Gm0Pack" field.</summary>
    public const int Gm0PackFieldNumber = 1001;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Mivatix.GRPC.StgGM0_Pack Gm0Pack {
      get { return dataCase_ == DataOneofCase.Gm0Pack ? (global::Mivatix.GRPC.StgGM0_Pack) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.Gm0Pack;
      }
    }

    /// <summary>Field number for the "ExecPack" field.</summary>
    public const int ExecPackFieldNumber = 1002;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Mivatix.GRPC.StgExec_Pack ExecPack {
      get { return dataCase_ == DataOneofCase.ExecPack ? (global::Mivatix.GRPC.StgExec_Pack) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.ExecPack;
      }
    }

    /// <summary>
    /// Single storage slot for whichever payload is active; dataCase_ records which type it holds
    /// and must always change together with it.
    /// </summary>
    private object data_;
    /// <summary>Enum of possible cases for the "Data" oneof.</summary>
    private DataOneofCase dataCase_ = DataOneofCase.None;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DataOneofCase DataCase {
      // Read-only; the case changes only through the payload setters and ClearData.
      get { return dataCase_; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearData() {
      // Resets both halves of the oneof together; afterwards every payload getter returns null.
      dataCase_ = DataOneofCase.None;
      data_ = null;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as StreamToGateway);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(StreamToGateway other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Strings compare by value, and an empty string and a never-set field are identical since
      // both hold "".
      if (CurrTimetag != other.CurrTimetag) return false;
      if (GMsgId != other.GMsgId) return false;
      if (LMsgId != other.LMsgId) return false;
      if (Command != other.Command) return false;
      // Inactive payload getters return null and object.Equals(null, null) is true, so these
      // checks fail only when one side has a payload the other lacks or the two payloads differ by
      // value.
      if (!object.Equals(Connection, other.Connection)) return false;
      if (!object.Equals(InfoPack, other.InfoPack)) return false;
      if (!object.Equals(ExchangeInfoRPack, other.ExchangeInfoRPack)) return false;
      if (!object.Equals(LicenseInfo, other.LicenseInfo)) return false;
      if (!object.Equals(Gm0Pack, other.Gm0Pack)) return false;
      if (!object.Equals(ExecPack, other.ExecPack)) return false;
      if (DataCase != other.DataCase) return false;
      // Unknown fields take part in equality, so two messages with identical known fields but
      // different unrecognised data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Empty strings contribute nothing, matching Equals where empty and unset are the same; XOR
      // makes the result independent of the order fields are combined.
      if (CurrTimetag.Length != 0) hash ^= CurrTimetag.GetHashCode();
      if (GMsgId.Length != 0) hash ^= GMsgId.GetHashCode();
      if (LMsgId.Length != 0) hash ^= LMsgId.GetHashCode();
      if (Command.Length != 0) hash ^= Command.GetHashCode();
      if (dataCase_ == DataOneofCase.Connection) hash ^= Connection.GetHashCode();
      if (dataCase_ == DataOneofCase.InfoPack) hash ^= InfoPack.GetHashCode();
      if (dataCase_ == DataOneofCase.ExchangeInfoRPack) hash ^= ExchangeInfoRPack.GetHashCode();
      if (dataCase_ == DataOneofCase.LicenseInfo) hash ^= LicenseInfo.GetHashCode();
      if (dataCase_ == DataOneofCase.Gm0Pack) hash ^= Gm0Pack.GetHashCode();
      if (dataCase_ == DataOneofCase.ExecPack) hash ^= ExecPack.GetHashCode();
      // The case number is mixed in so equal-looking payloads of different types hash differently
      // more often; None adds 0.
      hash ^= (int) dataCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Returns a JSON text of the message for logging or debugging, built by the library's
      // diagnostic formatter.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Delegates to InternalWriteTo through the buffer-based writer.
      output.WriteRawMessage(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order and only when non-empty. Tag 10 is field 1 with
      // wire type 2 (length-delimited): 1 << 3 | 2 = 10, and likewise 18, 26 and 34 for fields 2
      // to 4.
      if (CurrTimetag.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(CurrTimetag);
      }
      if (GMsgId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(GMsgId);
      }
      if (LMsgId.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(LMsgId);
      }
      if (Command.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Command);
      }
      if (dataCase_ == DataOneofCase.Connection) {
        // Field 101 needs a two-byte varint tag: 101 << 3 | 2 = 810, written low seven bits first
        // as 810 % 128 = 42 with the continuation bit set (170), then 810 >> 7 = 6.
        output.WriteRawTag(170, 6);
        output.WriteMessage(Connection);
      }
      if (dataCase_ == DataOneofCase.InfoPack) {
        output.WriteRawTag(250, 6);
        output.WriteMessage(InfoPack);
      }
      if (dataCase_ == DataOneofCase.ExchangeInfoRPack) {
        // Same scheme for field 201: 1610 % 128 = 74, plus 128 gives 202, and 1610 >> 7 = 12.
        output.WriteRawTag(202, 12);
        output.WriteMessage(ExchangeInfoRPack);
      }
      if (dataCase_ == DataOneofCase.LicenseInfo) {
        output.WriteRawTag(234, 18);
        output.WriteMessage(LicenseInfo);
      }
      if (dataCase_ == DataOneofCase.Gm0Pack) {
        // Field 1001 gives 8010, so 202 then 62; field 1002 below gives 8018, so 210 then 62.
        output.WriteRawTag(202, 62);
        output.WriteMessage(Gm0Pack);
      }
      if (dataCase_ == DataOneofCase.ExecPack) {
        output.WriteRawTag(210, 62);
        output.WriteMessage(ExecPack);
      }
      // Unrecognised fields are written last, after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must mirror InternalWriteTo exactly, because this size becomes the length prefix when the
      // message is nested; a field added to one method must be added to the other.
      int size = 0;
      if (CurrTimetag.Length != 0) {
        // One byte for the single-byte tag plus the string's length prefix and UTF-8 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CurrTimetag);
      }
      if (GMsgId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(GMsgId);
      }
      if (LMsgId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LMsgId);
      }
      if (Command.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Command);
      }
      if (dataCase_ == DataOneofCase.Connection) {
        // Two bytes for the two-byte tag shown in InternalWriteTo, plus the nested message's
        // length prefix and body.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Connection);
      }
      if (dataCase_ == DataOneofCase.InfoPack) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(InfoPack);
      }
      if (dataCase_ == DataOneofCase.ExchangeInfoRPack) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ExchangeInfoRPack);
      }
      if (dataCase_ == DataOneofCase.LicenseInfo) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(LicenseInfo);
      }
      if (dataCase_ == DataOneofCase.Gm0Pack) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Gm0Pack);
      }
      if (dataCase_ == DataOneofCase.ExecPack) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ExecPack);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(StreamToGateway other) {
      // Merging from null does nothing.
      if (other == null) {
        return;
      }
      // Only non-empty strings overwrite, so an empty field in other never clears a value already
      // set here.
      if (other.CurrTimetag.Length != 0) {
        CurrTimetag = other.CurrTimetag;
      }
      if (other.GMsgId.Length != 0) {
        GMsgId = other.GMsgId;
      }
      if (other.LMsgId.Length != 0) {
        LMsgId = other.LMsgId;
      }
      if (other.Command.Length != 0) {
        Command = other.Command;
      }
      // If this message already holds the same case, the two payloads merge field by field;
      // otherwise a fresh instance replaces whatever payload was active. Example: this holds
      // Connection and other holds InfoPack, so InfoPack reads null, a new StgLocalInfoPack is
      // assigned (dropping Connection), and other's content is merged into it.
      switch (other.DataCase) {
        case DataOneofCase.Connection:
          if (Connection == null) {
            Connection = new global::Mivatix.GRPC.StgCheckConnection();
          }
          // Merges other's payload into the instance held here rather than taking a reference to
          // other's object.
          Connection.MergeFrom(other.Connection);
          break;
        case DataOneofCase.InfoPack:
          if (InfoPack == null) {
            InfoPack = new global::Mivatix.GRPC.StgLocalInfoPack();
          }
          InfoPack.MergeFrom(other.InfoPack);
          break;
        case DataOneofCase.ExchangeInfoRPack:
          if (ExchangeInfoRPack == null) {
            ExchangeInfoRPack = new global::Mivatix.GRPC.StgExchange_Pack();
          }
          ExchangeInfoRPack.MergeFrom(other.ExchangeInfoRPack);
          break;
        case DataOneofCase.LicenseInfo:
          if (LicenseInfo == null) {
            LicenseInfo = new global::Mivatix.GRPC.StgLicenseInfo();
          }
          LicenseInfo.MergeFrom(other.LicenseInfo);
          break;
        case DataOneofCase.Gm0Pack:
          if (Gm0Pack == null) {
            Gm0Pack = new global::Mivatix.GRPC.StgGM0_Pack();
          }
          Gm0Pack.MergeFrom(other.Gm0Pack);
          break;
        case DataOneofCase.ExecPack:
          if (ExecPack == null) {
            ExecPack = new global::Mivatix.GRPC.StgExec_Pack();
          }
          ExecPack.MergeFrom(other.ExecPack);
          break;
      }

      // Unknown fields from other are added to this message's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // Routes to InternalMergeFrom through the buffer-based reader; existing values are merged
      // into, not cleared first.
      input.ReadRawMessage(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads until ReadTag returns 0, which signals the end of the input or of the current nested
      // message.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed, including a known field number sent with an unexpected wire
            // type, is kept rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated string field in the input overwrites, so the last occurrence wins.
            CurrTimetag = input.ReadString();
            break;
          }
          case 18: {
            GMsgId = input.ReadString();
            break;
          }
          case 26: {
            LMsgId = input.ReadString();
            break;
          }
          case 34: {
            Command = input.ReadString();
            break;
          }
          // If Connection is already active, for example from an earlier occurrence of field 101,
          // its content goes into the new builder first so the incoming bytes merge onto it; any
          // other active case is discarded when the builder is assigned.
          case 810: {
            global::Mivatix.GRPC.StgCheckConnection subBuilder = new global::Mivatix.GRPC.StgCheckConnection();
            if (dataCase_ == DataOneofCase.Connection) {
              subBuilder.MergeFrom(Connection);
            }
            input.ReadMessage(subBuilder);
            // Assigning through the property sets dataCase_, making this the active payload.
            Connection = subBuilder;
            break;
          }
          case 890: {
            global::Mivatix.GRPC.StgLocalInfoPack subBuilder = new global::Mivatix.GRPC.StgLocalInfoPack();
            if (dataCase_ == DataOneofCase.InfoPack) {
              subBuilder.MergeFrom(InfoPack);
            }
            input.ReadMessage(subBuilder);
            InfoPack = subBuilder;
            break;
          }
          case 1610: {
            global::Mivatix.GRPC.StgExchange_Pack subBuilder = new global::Mivatix.GRPC.StgExchange_Pack();
            if (dataCase_ == DataOneofCase.ExchangeInfoRPack) {
              subBuilder.MergeFrom(ExchangeInfoRPack);
            }
            input.ReadMessage(subBuilder);
            ExchangeInfoRPack = subBuilder;
            break;
          }
          case 2410: {
            global::Mivatix.GRPC.StgLicenseInfo subBuilder = new global::Mivatix.GRPC.StgLicenseInfo();
            if (dataCase_ == DataOneofCase.LicenseInfo) {
              subBuilder.MergeFrom(LicenseInfo);
            }
            input.ReadMessage(subBuilder);
            LicenseInfo = subBuilder;
            break;
          }
          // A payload later in the input replaces an earlier one of a different case, so with both
          // 101 and 1001 present, in that order, only the Gm0Pack remains.
          case 8010: {
            global::Mivatix.GRPC.StgGM0_Pack subBuilder = new global::Mivatix.GRPC.StgGM0_Pack();
            if (dataCase_ == DataOneofCase.Gm0Pack) {
              subBuilder.MergeFrom(Gm0Pack);
            }
            input.ReadMessage(subBuilder);
            Gm0Pack = subBuilder;
            break;
          }
          case 8018: {
            global::Mivatix.GRPC.StgExec_Pack subBuilder = new global::Mivatix.GRPC.StgExec_Pack();
            if (dataCase_ == DataOneofCase.ExecPack) {
              subBuilder.MergeFrom(ExecPack);
            }
            input.ReadMessage(subBuilder);
            ExecPack = subBuilder;
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// 連線檢查
  /// </summary>
  public sealed class StgCheckConnection : pb::IMessage<StgCheckConnection>, pb::IBufferMessage {
    /// <summary>
    /// Parser for the connection-check payload that StreamToGateway nests under field 101; the
    /// class follows the same pattern as the envelope, with one string field.
    /// </summary>
    private static readonly pb::MessageParser<StgCheckConnection> _parser = new pb::MessageParser<StgCheckConnection>(() => new StgCheckConnection());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<StgCheckConnection> Parser { get { return _parser; } }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 is the second message in the file descriptor's list, so it depends on the same
      // ordering as StreamToGateway's index 0.
      get { return global::Mivatix.GRPC.GatewayGRpcReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public StgCheckConnection() {
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public StgCheckConnection(StgCheckConnection other) : this() {
      // Copying the string reference is enough because strings are immutable.
      key_ = other.key_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public StgCheckConnection Clone() {
      return new StgCheckConnection(this);
    }

    /// <summary>Field number for the "KEY" field.</summary>
    public const int KeyFieldNumber = 1;
    private string key_ = "";
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Key {
      get { return key_; }
      set {
        key_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as StgCheckConnection);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(StgCheckConnection other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Equality is by Key value plus unknown fields; an empty Key and an unset Key are the same.
      if (Key != other.Key) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (Key.Length != 0) hash ^= Key.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Key.Length != 0) {
        // Tag 10 is field 1 with wire type 2; it is omitted when Key is empty, so the message
        // serializes to zero bytes unless unknown fields were kept.
        output.WriteRawTag(10);
        output.WriteString(Key);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (Key.Length != 0) {
        // Must stay in step with InternalWriteTo: one tag byte plus the length-prefixed string.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Key);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(StgCheckConnection other) {
      if (other == null) {
        return;
      }
      // An empty Key in other leaves this Key unchanged.
      if (other.Key.Length != 0) {
        Key = other.Key;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Same loop as the envelope: it stops at tag 0 and keeps unrecognised tags, and a repeated
      // Key tag overwrites so the last value wins.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            Key = input.ReadString();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
