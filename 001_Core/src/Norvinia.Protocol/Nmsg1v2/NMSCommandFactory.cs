using System;
using System.Collections.Generic;

namespace Norvinia.Protocol.Nmsg1v2 {
  public static class NMSCommandFactory {
    // builds the command from its bytes; the first byte is the command type
    public static NMSCommand BuildNMSCommand(List <byte> src) {
      switch ((NMSCommand.commandType)src[0]) {
        case NMSCommand.commandType.ACK:    return new NMSCommandAck(src);
        case NMSCommand.commandType.ERROR:  return new NMSCommandError(src);
        case NMSCommand.commandType.GETVAL: return new NMSCommandGetVal(src);
        case NMSCommand.commandType.SETVAL: return new NMSCommandSetVal(src);
        case NMSCommand.commandType.VALUE:  return new NMSCommandValue(src);
        default: throw new ArgumentOutOfRangeException(nameof(src));
      }
    } /* BuildNMSCommand */
  }
}
