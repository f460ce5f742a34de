/*
 * Defines two protocol-buffer message types used on a gateway stream. StreamToGateway carries four
 * string header fields and a oneof data slot that holds at most one of six payload sub-messages.
 * StgCheckConnection holds a single key string and is one of those payloads. Each type serializes
 * through Google.Protobuf's buffer interface: WriteTo hands the message to the output stream,
 * which calls back InternalWriteTo, and MergeFrom(CodedInputStream) likewise ends in
 * InternalMergeFrom, which walks tags until the input ends. Default values are skipped when
 * writing and sizing, unrecognized tags are kept and written back out, and the oneof state lives
 * in the paired fields data_ and dataCase_.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Mivatix.GRPC {

  #region Messages
  /// <summary>
  ///要傳送給GW的資料
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public sealed class StreamToGateway : pb::IMessage<StreamToGateway>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser whose factory builds an empty instance that parsing then fills through
    /// MergeFrom, so Parser.ParseFrom is the usual way to decode bytes into this type.
    /// </summary>
    private static readonly pb::MessageParser<StreamToGateway> _parser = new pb::MessageParser<StreamToGateway>(() => new StreamToGateway());
    /// <summary>
    /// Holds fields whose tags this type does not recognize. It stays null until the first such
    /// field is read, so every use either checks for null or goes through UnknownFieldSet helpers
    /// that accept null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<StreamToGateway> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 picks this message's entry from the reflection class's list of message types.
      // StgCheckConnection reads index 1 from the same list.
      get { return GatewayGRpcReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Explicit interface form, so generic protobuf code can reach the same static descriptor
      // through an instance.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StreamToGateway() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StreamToGateway(StreamToGateway other) : this() {
      // Strings are immutable, so copying the references of the four header fields is enough for
      // them.
      currTimetag_ = other.currTimetag_;
      gMsgId_ = other.gMsgId_;
      lMsgId_ = other.lMsgId_;
      command_ = other.command_;
      // Only the active oneof case is copied, through that payload's own Clone. When the source's
      // case is None, nothing is set and the copy keeps its default of None.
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

      // Unknown fields are cloned too, so the copy writes out the same unrecognized data as the
      // source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StreamToGateway Clone() {
      // Delegates to the copy constructor above.
      return new StreamToGateway(this);
    }

    /// <summary>Field number for the "curr_timetag" field.</summary>
    public const int CurrTimetagFieldNumber = 1;
    /// <summary>
    /// Starts as an empty string rather than null, and the setter keeps it non-null. That is what
    /// lets every Length check in this class run without a null test.
    /// </summary>
    private string currTimetag_ = "";
    /// <summary>
    ///! 不用的值要給空字串
    ///目前時間 字串
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string CurrTimetag {
      get { return currTimetag_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, so a caller clears the field by
        // assigning an empty string. An empty string is also the value left off the wire.
        currTimetag_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "g_msg_id" field.</summary>
    public const int GMsgIdFieldNumber = 2;
    /// <summary>
    /// Same empty-string default and non-null rule as CurrTimetag; written under tag 18 (field 2,
    /// length-delimited).
    /// </summary>
    private string gMsgId_ = "";
    /// <summary>
    ///GW端發出的指令 ID
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string GMsgId {
      get { return gMsgId_; }
      set {
        gMsgId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "l_msg_id" field.</summary>
    public const int LMsgIdFieldNumber = 3;
    /// <summary>
    /// Same rules again; written under tag 26 (field 3).
    /// </summary>
    private string lMsgId_ = "";
    /// <summary>
    ///本機的 ID
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string LMsgId {
      get { return lMsgId_; }
      set {
        lMsgId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "command" field.</summary>
    public const int CommandFieldNumber = 4;
    /// <summary>
    /// Same rules again; written under tag 34 (field 4).
    /// </summary>
    private string command_ = "";
    /// <summary>
    ///要傳出去的命令
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Command {
      get { return command_; }
      set {
        command_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "connection" field.</summary>
    public const int ConnectionFieldNumber = 101;
    /// <summary>
    ///! 不知道該怎麼使用oneof的時候，就把此值填寫為none
    /// 檢查 GW 是否存活
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgCheckConnection Connection {
      // Returns null unless Connection is the active case. Reading an unselected case therefore
      // never fails a cast and never exposes a different payload held in data_.
      get { return dataCase_ == DataOneofCase.Connection ? (StgCheckConnection) data_ : null; }
      set {
        data_ = value;
        // Assigning a value stores it in the shared slot and makes Connection the active case,
        // which drops whichever other payload was set. Assigning null resets the case to None.
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.Connection;
      }
    }

    /// <summary>Field number for the "info_pack" field.</summary>
    public const int InfoPackFieldNumber = 111;
    /// <summary>
    /// 更新Table1的資料
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgLocalInfoPack InfoPack {
      // Same pattern: InfoPack is visible only while dataCase_ says InfoPack, and setting it
      // replaces any other payload.
      get { return dataCase_ == DataOneofCase.InfoPack ? (StgLocalInfoPack) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.InfoPack;
      }
    }

    /// <summary>Field number for the "exchange_info_r_pack" field.</summary>
    public const int ExchangeInfoRPackFieldNumber = 201;
    /// <summary>
    /// 更新需要向他人索取的交換檔
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgExchange_Pack ExchangeInfoRPack {
      // Same pattern for the exchange payload; a cast is safe because the case check guarantees
      // what data_ holds.
      get { return dataCase_ == DataOneofCase.ExchangeInfoRPack ? (StgExchange_Pack) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.ExchangeInfoRPack;
      }
    }

    /// <summary>Field number for the "license_info" field.</summary>
    public const int LicenseInfoFieldNumber = 301;
    /// <summary>
    /// 更新授權碼資料，驗證授權碼後傳提示
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgLicenseInfo LicenseInfo {
      // Same pattern for the license payload; setting it to null clears whatever payload was
      // active.
      get { return dataCase_ == DataOneofCase.LicenseInfo ? (StgLicenseInfo) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.LicenseInfo;
      }
    }

    /// <summary>Field number for the "gm0_pack" field.</summary>
    public const int Gm0PackFieldNumber = 1001;
    /// <summary>
    /// GM0
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgGM0_Pack Gm0Pack {
      // Gm0Pack and ExecPack use field numbers above 1000, but like every payload here their tags
      // still fit in two varint bytes.
      get { return dataCase_ == DataOneofCase.Gm0Pack ? (StgGM0_Pack) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.Gm0Pack;
      }
    }

    /// <summary>Field number for the "exec_pack" field.</summary>
    public const int ExecPackFieldNumber = 1002;
    /// <summary>
    /// 用來執行特定演算法
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgExec_Pack ExecPack {
      get { return dataCase_ == DataOneofCase.ExecPack ? (StgExec_Pack) data_ : null; }
      set {
        data_ = value;
        dataCase_ = value == null ? DataOneofCase.None : DataOneofCase.ExecPack;
      }
    }

    /// <summary>
    /// Holds the single payload object for whichever case dataCase_ names. The two must always
    /// change together, which every payload setter and ClearData do.
    /// </summary>
    private object data_;
    /// <summary>Enum of possible cases for the "data" oneof.</summary>
    public enum DataOneofCase {
      /// <summary>
      /// Each case value equals its field number, so (int)dataCase_ is the field number of the
      /// active payload. None is 0 because no field uses number 0.
      /// </summary>
      None = 0,
      Connection = 101,
      InfoPack = 111,
      ExchangeInfoRPack = 201,
      LicenseInfo = 301,
      Gm0Pack = 1001,
      ExecPack = 1002,
    }
    /// <summary>
    /// Starts at None, so a fresh message has no payload and every payload getter returns null.
    /// </summary>
    private DataOneofCase dataCase_ = DataOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DataOneofCase DataCase {
      // Read-only. The case changes only through the payload setters, ClearData or parsing.
      get { return dataCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearData() {
      // Resets case and slot together, so neither a getter nor serialization sees the old payload.
      dataCase_ = DataOneofCase.None;
      data_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // The as-cast turns an object of another type into null, which the typed overload reports as
      // not equal.
      return Equals(other as StreamToGateway);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(StreamToGateway other) {
      // Null is never equal. The same reference is equal at once, without comparing fields.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Strings compare by value, so two empty fields match.
      if (CurrTimetag != other.CurrTimetag) return false;
      if (GMsgId != other.GMsgId) return false;
      if (LMsgId != other.LMsgId) return false;
      if (Command != other.Command) return false;
      // Each payload getter yields null unless its case is active, so these six checks compare
      // only the active payloads. object.Equals treats two nulls as equal and otherwise calls the
      // payload's own Equals.
      if (!object.Equals(Connection, other.Connection)) return false;
      if (!object.Equals(InfoPack, other.InfoPack)) return false;
      if (!object.Equals(ExchangeInfoRPack, other.ExchangeInfoRPack)) return false;
      if (!object.Equals(LicenseInfo, other.LicenseInfo)) return false;
      if (!object.Equals(Gm0Pack, other.Gm0Pack)) return false;
      if (!object.Equals(ExecPack, other.ExecPack)) return false;
      // The case is compared explicitly as well, alongside the payload comparisons above.
      if (DataCase != other.DataCase) return false;
      // Unknown fields count toward equality. Two messages with the same known fields but
      // different unrecognized data are therefore not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-default field. Empty strings and inactive
      // payloads are skipped, in step with Equals, so equal messages hash alike.
      int hash = 1;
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
      // Mixing in the case number helps separate payloads of different cases. With no payload this
      // XORs 0 and leaves the hash unchanged.
      hash ^= (int) dataCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // Produces Google.Protobuf's JSON diagnostic text, not the binary wire form.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage passes this message to the stream's buffer writer, which calls
      // InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each string is written only when non-empty, the proto3 rule that default values stay off
      // the wire. A reader treats the absent field as the empty default.
      if (CurrTimetag.Length != 0) {
        // A tag is the field number shifted left three bits, ORed with the wire type. Field 1 with
        // type 2 (length-delimited) gives 1*8+2 = 10; fields 2, 3 and 4 give 18, 26 and 34.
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
        // Field 101 gives 101*8+2 = 810, too large for one varint byte. Its low seven bits, 42,
        // plus the continuation bit 128 give 170, and 810>>7 = 6 is the second byte.
        output.WriteRawTag(170, 6);
        output.WriteMessage(Connection);
      }
      if (dataCase_ == DataOneofCase.InfoPack) {
        // Field 111: 111*8+2 = 890; 890&127 = 122, plus 128 is 250; 890>>7 = 6.
        output.WriteRawTag(250, 6);
        output.WriteMessage(InfoPack);
      }
      if (dataCase_ == DataOneofCase.ExchangeInfoRPack) {
        // Field 201: 201*8+2 = 1610; 1610&127 = 74, plus 128 is 202; 1610>>7 = 12.
        output.WriteRawTag(202, 12);
        output.WriteMessage(ExchangeInfoRPack);
      }
      if (dataCase_ == DataOneofCase.LicenseInfo) {
        // Field 301: 301*8+2 = 2410; 2410&127 = 106, plus 128 is 234; 2410>>7 = 18.
        output.WriteRawTag(234, 18);
        output.WriteMessage(LicenseInfo);
      }
      if (dataCase_ == DataOneofCase.Gm0Pack) {
        // Field 1001: 1001*8+2 = 8010; 8010&127 = 74, plus 128 is 202; 8010>>7 = 62.
        output.WriteRawTag(202, 62);
        output.WriteMessage(Gm0Pack);
      }
      if (dataCase_ == DataOneofCase.ExecPack) {
        // Field 1002: 1002*8+2 = 8018; 8018&127 = 82, plus 128 is 210; 8018>>7 = 62.
        output.WriteRawTag(210, 62);
        output.WriteMessage(ExecPack);
      }
      // Unrecognized fields are appended after the known ones, so a message passed through this
      // type keeps data it cannot read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // Must count exactly the bytes InternalWriteTo writes, because this size becomes the length
      // prefix when the message is nested. A field written in one method but not counted in the
      // other breaks the framing.
      int size = 0;
      if (CurrTimetag.Length != 0) {
        // The 1 is the one-byte tag; ComputeStringSize adds the varint length prefix and the UTF-8
        // byte count. For example, "abc" costs 1+1+3 = 5 bytes.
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
        // The 2 is the two-byte tag worked out in InternalWriteTo. ComputeMessageSize adds the
        // payload's own size plus its length prefix.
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
        // Unknown fields carry their own tags, so their whole encoded size is added as is.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(StreamToGateway other) {
      // A null source is a no-op, not an error.
      if (other == null) {
        return;
      }
      // Only non-empty strings overwrite. Merging in a message whose field is empty keeps this
      // message's value, so a merge cannot clear a field.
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
      // When both messages hold the same case, the source payload is merged into the existing one.
      // Otherwise the getter returns null, so a new empty payload is set, which drops any other
      // case, and is then filled from the source.
      switch (other.DataCase) {
        case DataOneofCase.Connection:
          if (Connection == null) {
            Connection = new StgCheckConnection();
          }
          Connection.MergeFrom(other.Connection);
          break;
        case DataOneofCase.InfoPack:
          if (InfoPack == null) {
            InfoPack = new StgLocalInfoPack();
          }
          InfoPack.MergeFrom(other.InfoPack);
          break;
        case DataOneofCase.ExchangeInfoRPack:
          if (ExchangeInfoRPack == null) {
            ExchangeInfoRPack = new StgExchange_Pack();
          }
          ExchangeInfoRPack.MergeFrom(other.ExchangeInfoRPack);
          break;
        case DataOneofCase.LicenseInfo:
          if (LicenseInfo == null) {
            LicenseInfo = new StgLicenseInfo();
          }
          LicenseInfo.MergeFrom(other.LicenseInfo);
          break;
        case DataOneofCase.Gm0Pack:
          if (Gm0Pack == null) {
            Gm0Pack = new StgGM0_Pack();
          }
          Gm0Pack.MergeFrom(other.Gm0Pack);
          break;
        case DataOneofCase.ExecPack:
          if (ExecPack == null) {
            ExecPack = new StgExec_Pack();
          }
          ExecPack.MergeFrom(other.ExecPack);
          break;
      }

      // Combines both unknown-field sets; either side may be null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom below. Because it merges, values already in this
      // message stay unless the input overwrites them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. A tag may appear more than
      // once; for strings the last value read wins.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag not listed, including a known field number arriving with another wire type,
            // goes into the unknown-field set instead of being rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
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
          // 810 is field 101 with wire type 2, the value written as the bytes 170, 6.
          case 810: {
            StgCheckConnection subBuilder = new StgCheckConnection();
            // If Connection is already active, the builder starts from it, so repeated occurrences
            // of the field merge. Otherwise it starts empty, and the assignment below switches the
            // case and discards any other payload.
            if (dataCase_ == DataOneofCase.Connection) {
              subBuilder.MergeFrom(Connection);
            }
            input.ReadMessage(subBuilder);
            Connection = subBuilder;
            break;
          }
          case 890: {
            StgLocalInfoPack subBuilder = new StgLocalInfoPack();
            if (dataCase_ == DataOneofCase.InfoPack) {
              subBuilder.MergeFrom(InfoPack);
            }
            input.ReadMessage(subBuilder);
            InfoPack = subBuilder;
            break;
          }
          // 1610 is field 201. The same merge-or-replace rule applies as for the other payload
          // tags.
          case 1610: {
            StgExchange_Pack subBuilder = new StgExchange_Pack();
            if (dataCase_ == DataOneofCase.ExchangeInfoRPack) {
              subBuilder.MergeFrom(ExchangeInfoRPack);
            }
            input.ReadMessage(subBuilder);
            ExchangeInfoRPack = subBuilder;
            break;
          }
          case 2410: {
            StgLicenseInfo subBuilder = new StgLicenseInfo();
            if (dataCase_ == DataOneofCase.LicenseInfo) {
              subBuilder.MergeFrom(LicenseInfo);
            }
            input.ReadMessage(subBuilder);
            LicenseInfo = subBuilder;
            break;
          }
          // 8010 and 8018 are fields 1001 and 1002. When payload tags for different cases appear,
          // the last one read decides the case that remains.
          case 8010: {
            StgGM0_Pack subBuilder = new StgGM0_Pack();
            if (dataCase_ == DataOneofCase.Gm0Pack) {
              subBuilder.MergeFrom(Gm0Pack);
            }
            input.ReadMessage(subBuilder);
            Gm0Pack = subBuilder;
            break;
          }
          case 8018: {
            StgExec_Pack subBuilder = new StgExec_Pack();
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
  ///CheckConnection的命令
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public sealed class StgCheckConnection : pb::IMessage<StgCheckConnection>, pb::IBufferMessage {
    /// <summary>
    /// Same parser pattern; its factory returns an empty StgCheckConnection for parsing to fill.
    /// </summary>
    private static readonly pb::MessageParser<StgCheckConnection> _parser = new pb::MessageParser<StgCheckConnection>(() => new StgCheckConnection());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<StgCheckConnection> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 of the same message-type list used by StreamToGateway.
      get { return GatewayGRpcReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgCheckConnection() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgCheckConnection(StgCheckConnection other) : this() {
      // The key is an immutable string, so copying the reference is enough.
      key_ = other.key_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public StgCheckConnection Clone() {
      return new StgCheckConnection(this);
    }

    /// <summary>Field number for the "key" field.</summary>
    public const int KeyFieldNumber = 1;
    /// <summary>
    /// Empty by default and kept non-null by the setter; an empty key is not written to the wire.
    /// </summary>
    private string key_ = "";
    /// <summary>
    ///!空字串表示不需求輸出
    /// 需要的key
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Key {
      get { return key_; }
      set {
        // Throws ArgumentNullException on null; assign an empty string instead.
        key_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as StgCheckConnection);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(StgCheckConnection other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Equality is the key compared by value, plus the unknown fields on the next line.
      if (Key != other.Key) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // An empty key adds nothing, so a default instance with no unknown fields hashes to 1.
      if (Key.Length != 0) hash ^= Key.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Key.Length != 0) {
        // Field 1, length-delimited: 1*8+2 = 10, a single tag byte.
        output.WriteRawTag(10);
        output.WriteString(Key);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Key.Length != 0) {
        // One tag byte plus the length prefix and the UTF-8 bytes of the key.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Key);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(StgCheckConnection other) {
      if (other == null) {
        return;
      }
      // An empty key in the source leaves this message's key unchanged.
      if (other.Key.Length != 0) {
        Key = other.Key;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads until ReadTag returns 0 at the end of input. If the key tag repeats, the last value
      // wins.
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
