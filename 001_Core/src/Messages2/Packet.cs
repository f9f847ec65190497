/*
 * Pairs a routing header with a protocol command and turns them into bytes: the 8 header bytes
 * first, then the command's own encoding. The List constructor reads the same layout back. The
 * array index and the two protocol option values are held alongside but are not part of the bytes.
 * The address accessors read and write the shared routing header.
 */
using System;
using System.Collections.Generic;

namespace Messages2
{
    public class Packet: Norvinia.Protocol.IProtocolFrame
    {
        /// <summary>
        /// -1 means no array index; both constructors reset to it.
        /// </summary>
        int _arrIdx = -1;
        int _protoOpt = 0;
        int _protoOptPar = 0;

        Protocol.RoutingHeader _routing;

        Protocol.Command _command;
        public Protocol.RoutingHeader GetRouting()
        {
            return _routing;
        }

        public Protocol.Command GetCommand()
        {
            return _command;
        }


        public int GetArrayIndex()
        {
            return _arrIdx;
        }
         public void SetArrayIndex(int index)
        {
            _arrIdx = index;
        }

        public int GetProtoOption()
        {
            return _protoOpt;
        }
        public void SetProtoOption(int option)
        {
            _protoOpt = option;
        }
        public int GetProtoOptionParam()
        {
            return _protoOptPar;
        }
        public void SetProtoOptionParam(int param)
        {
            _protoOptPar = param;
        }

        public Protocol.Address GetSourceAddress()
        {
            return _routing.GetSourceAddress();
        }

        public void SetSourceAddress(Protocol.Address address)
        {
            _routing.SetSourceAddress(address);
        }

        public Protocol.Address GetDestAddress()
        {
            return _routing.GetDestAddress();
        }
        public void SetDestAddress(Protocol.Address address)
        {
            _routing.SetDestAddress(address);
        }


        protected void ResetArrayIndex()
        {
            _arrIdx = -1;
        }
        public Packet(Protocol.RoutingHeader routing, Protocol.Command command)
        {
            ResetArrayIndex();
            _routing = routing;
            _command = command;
        }

        /// <summary>
        /// Needs at least 8 bytes for the header, or GetRange throws; everything after them goes to
        /// CommandParser.
        /// </summary>
        public Packet(List<Byte> data)
        {
            ResetArrayIndex();
            _routing = new Protocol.RoutingHeader(data.GetRange(0,8));
            
            _command = Protocol.CommandParser.Parse(data.GetRange(8,data.Count-8));
        }
        /// <summary>
        /// Appends to data without clearing it; Frame.Serialize clears the list before calling
        /// this.
        /// </summary>
        public void Serialize(List<Byte> data)
        {
            _routing.AppendTo(data);
            _command.Serialize(data);

        }
    }

}
