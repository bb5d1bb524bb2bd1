namespace NurApiDotNet {
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;



    /// <summary>
    /// Implements all the NurApi class functions, types and enumerations.
    /// </summary>
    public partial class NurApi
    {

        #region PUBLIC CLASS: Native macro translations

        /// <summary>
        /// Enables faster protocol mode for writes. Write secured data will not be verified. 
        /// Can be used only if all other tags except the target have write unprotected memory banks.
        /// </summary>
        /// <param name="val">Value to set use block write</param>
        public void SetUseBlockWrite(bool val)
        {
            // Every call is refused until the native handle exists, so no native function here
            // receives the invalid handle value.
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // A non-zero native return is an error code. It is wrapped in NurApiException together
            // with the native function's name.
            int error = NurApiDll.NurApiSetUseBlockWrite(hApi, val);
            if (error != 0)
                throw new NurApiException("NurApiSetUseBlockWrite", error);
        }



        /// <summary>
        /// Disables NurAPI custom reselect code of the tag. NurAPI uses reselect-on-miss for tag operations.
        /// </summary>
        public void DisableCustomReselect()
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            int error = NurApiDll.NurApiDisableCustomReselect(hApi);
            if (error != 0)
                throw new NurApiException("DisableCustomReselect", error);
        }



        /// <summary>
        /// Gets faster protocol mode used for writes. Write secured data will not be verified.
        /// Can be used only if all other tags except the target have write unprotected memory banks.
        /// </summary>
        /// <returns>Value of use block write</returns>
        public bool GetUseBlockWrite()
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // Initialized because C# requires a ref argument to be definitely assigned. On a
            // non-zero error the method throws, so the value is returned only after a successful
            // call.
            bool val = false;
            int error = NurApiDll.NurApiGetUseBlockWrite(hApi, ref val);
            if (error != 0)
                throw new NurApiException("NurApiGetUseBlockWrite", error);

            return val;
        }

        /// <summary>
        /// Writes on tag by custom method.
        /// In EPC/TID/User mode writes the tag with given command and data.
        /// In singulated mode the tag is first singulated with given singulation bit mask and then
        /// written with given command and data.
        /// </summary>
        /// <param name="wrCmd">Custom command value to write</param>
        /// <param name="cmdBits">Bit length of command to transmit</param>
        /// <param name="wrBank">Target memory bank NUR_BANK_xx</param>
        /// <param name="bankBits">Number of bits to use in target bank. In standard this can be 8 or 32 depending on tag type.</param>
        /// <param name="passwd">Access / Kill password</param>
        /// <param name="secured">Use secured write</param>
        /// <param name="sBank">Singulation memory bank</param>
        /// <param name="sAddress">Singulation address bit offset</param>
        /// <param name="sMaskBitLength">Singulation bit count to be matched</param>
        /// <param name="sMask">Singulation bit mask</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">Write buffer to use</param>
        /// <param name="wrBufferPos">Data start position in write buffer</param>
        /// <param name="wrBufferLen">Length of data to read</param>
        public void CustomWriteSingulatedTag(uint wrCmd, byte cmdBits, uint wrBank, byte bankBits, uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, uint wrAddress, byte[] wrBuffer, int wrBufferPos, int wrBufferLen)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            byte[] proxy;

            // Only a non-zero start offset needs a copy, because the native call takes no offset.
            // The offset data moves into a new array of wrBufferLen bytes. With offset 0 the
            // caller's array is passed as is, and wrBufferLen limits how much of it is used.
            if (wrBufferPos != 0)
            {
                proxy = new byte[wrBufferLen];
                // Array.Copy throws ArgumentException when wrBufferPos + wrBufferLen runs past the
                // end of wrBuffer. For example, position 4 with length 8 fails on a 10-byte
                // buffer.
                Array.Copy(wrBuffer, wrBufferPos, proxy, 0, wrBufferLen);
            }
            else
                proxy = wrBuffer;

            int error = NurApiDll.NurApiCustomWriteSingulatedTag32(hApi, wrCmd, cmdBits, wrBank, bankBits, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, wrAddress, wrBufferLen, proxy);
            if (error != 0)
                throw new NurApiException("NurApiCustomWriteSingulatedTag32", error);
        }

        /// <summary>
        /// Writes on tag by custom method.
        /// In EPC/TID/User mode writes the tag with given command and data.
        /// In singulated mode the tag is first singulated with given singulation bit mask and then
        /// written with given command and data.
        /// </summary>
        /// <param name="wrCmd">Custom command value to write</param>
        /// <param name="cmdBits">Bit length of command to transmit</param>
        /// <param name="wrBank">Target memory bank NUR_BANK_xx</param>
        /// <param name="bankBits">Number of bits to use in target bank. In standard this can be 8 or 32 depending on tag type.</param>
        /// <param name="passwd">Access / Kill password</param>
        /// <param name="secured">Use secured write</param>
        /// <param name="sBank">Singulation memory bank</param>
        /// <param name="sAddress">Singulation address bit offset</param>
        /// <param name="sMaskBitLength">Singulation bit count to be matched</param>
        /// <param name="sMask">Singulation bit mask</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">Write buffer to use </param>
        public void CustomWriteSingulatedTag(uint wrCmd, byte cmdBits, uint wrBank, byte bankBits, uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, uint wrAddress, byte[] wrBuffer)
        {
            // The whole array becomes the payload, starting at offset 0 so no copy is made. A null
            // wrBuffer throws NullReferenceException here.
            CustomWriteSingulatedTag(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, wrAddress, wrBuffer, 0, wrBuffer.Length);
        }

        /// <summary>
        /// Writes on tag by custom method.
        /// In EPC/TID/User mode writes the tag with given command and data.
        /// In singulated mode the tag is first singulated with given singulation bit mask and then
        /// written with given command and data.
        /// </summary>
        /// <param name="wrCmd">Custom command value to write</param>
        /// <param name="cmdBits">Bit length of command to transmit</param>
        /// <param name="wrBank">Target memory bank NUR_BANK_xx</param>
        /// <param name="bankBits">Number of bits to use in target bank. In standard this can be 8 or 32 depending on tag type.</param>
        /// <param name="passwd">Access / Kill password</param>
        /// <param name="secured">Use secured write</param>
        /// <param name="sBank">Singulation memory bank</param>
        /// <param name="sAddress">Singulation address bit offset</param>
        /// <param name="sMask">Singulation bit mask</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">Write buffer to use </param>
        public void CustomWriteSingulatedTag(uint wrCmd, byte cmdBits, uint wrBank, byte bankBits, uint passwd, bool secured, byte sBank, uint sAddress, byte[] sMask, uint wrAddress, byte[] wrBuffer)
        {
            // The mask length in bits is the mask's byte count times 8, so a 4-byte mask matches
            // 32 bits. A null sMask throws NullReferenceException.
            CustomWriteSingulatedTag(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, sBank, sAddress, sMask.Length * 8, sMask, wrAddress, wrBuffer);
        }

        /// <summary>
        /// Writes on tag by custom method.
        /// In EPC/TID/User mode writes the tag with given command and data.
        /// In singulated mode the tag is first singulated with given singulation bit mask and then
        /// written with given command and data.
        /// </summary>
        /// <param name="wrCmd">Custom command value to write</param>
        /// <param name="cmdBits">Bit length of command to transmit</param>
        /// <param name="wrBank">Target memory bank NUR_BANK_xx</param>
        /// <param name="bankBits">Number of bits to use in target bank. In standard this can be 8 or 32 depending on tag type.</param>
        /// <param name="passwd">Access / Kill password</param>
        /// <param name="secured">Use secured write</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">Write buffer to use</param>
        /// <param name="wrBufferPos">Data start position in write buffer</param>
        /// <param name="wrBufferLen">Length of data to read</param>
        public void CustomWriteTag(uint wrCmd, byte cmdBits, uint wrBank, byte bankBits, uint passwd, bool secured, uint wrAddress, byte[] wrBuffer, int wrBufferPos, int wrBufferLen)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            byte[] proxy;

            // Same offset handling as CustomWriteSingulatedTag: a copy is made only when
            // wrBufferPos is non-zero.
            if (wrBufferPos != 0)
            {
                proxy = new byte[wrBufferLen];
                Array.Copy(wrBuffer, wrBufferPos, proxy, 0, wrBufferLen);
            }
            else
                proxy = wrBuffer;

            int error = NurApiDll.NurApiCustomWriteTag32(hApi, wrCmd, cmdBits, wrBank, bankBits, passwd, secured, wrAddress, wrBufferLen, proxy);
            if (error != 0)
                throw new NurApiException("NurApiWriteTag32", error);
        }

        /// <summary>
        /// Writes on tag by custom method.
        /// In EPC/TID/User mode writes the tag with given command and data.
        /// In singulated mode the tag is first singulated with given singulation bit mask and then
        /// written with given command and data.
        /// </summary>
        /// <param name="wrCmd">Custom command value to write</param>
        /// <param name="cmdBits">Bit length of command to transmit</param>
        /// <param name="wrBank">Target memory bank NUR_BANK_xx</param>
        /// <param name="bankBits">Number of bits to use in target bank. In standard this can be 8 or 32 depending on tag type.</param>
        /// <param name="passwd">Access / Kill password</param>
        /// <param name="secured">Use secured write</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">Write buffer to use</param>
        public void CustomWriteTag(uint wrCmd, byte cmdBits, uint wrBank, byte bankBits, uint passwd, bool secured, uint wrAddress, byte[] wrBuffer)
        {
            // The whole array is written from offset 0, so no intermediate copy is made.
            CustomWriteTag(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, wrAddress, wrBuffer, 0, wrBuffer.Length);

        }

        /// <summary>
        /// Writes on tag by custom method with command sequence. Tag must have been singulated first with CustomReadByEpc.
        /// </summary>
        /// <param name="wrCmd">Custom command value to write</param>
        /// <param name="cmdBits">Bit length of command to transmit</param>
        /// <param name="wrBank">Target memory bank NUR_BANK_xx</param>
        /// <param name="bankBits">Number of bits to use in target bank. In standard this can be 8 or 32 depending on tag type.</param>
        /// <param name="passwd">Access / Kill password</param>
        /// <param name="secured">Use secured write</param>
        /// <param name="epc">EPC used as singulation mask</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">Write buffer to use</param>
        /// <param name="wrBufferPos">Data start position in write buffer</param>
        /// <param name="wrBufferLen">Length of data to read</param>
        public void CustomWriteTagByEPC(uint wrCmd, byte cmdBits, uint wrBank, byte bankBits, uint passwd, bool secured, byte[] epc, uint wrAddress, byte[] wrBuffer, int wrBufferPos, int wrBufferLen)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            byte[] proxy;

            // Same offset handling as CustomWriteSingulatedTag: a copy is made only when
            // wrBufferPos is non-zero.
            if (wrBufferPos != 0)
            {
                proxy = new byte[wrBufferLen];
                Array.Copy(wrBuffer, wrBufferPos, proxy, 0, wrBufferLen);
            }
            else
                proxy = wrBuffer;

            // The EPC byte count is passed as uint. A null epc throws NullReferenceException
            // before the native call.
            int error = NurApiDll.NurApiCustomWriteTagByEPC(hApi, wrCmd, cmdBits, wrBank, bankBits, passwd, secured, epc, (uint)epc.Length, wrAddress, wrBufferLen, proxy);
            if (error != 0)
                throw new NurApiException("NurApiWriteTagByEPC", error);

        }

        /// <summary>
        /// Writes on tag by custom method with command sequence. Tag must have been singulated first with CustomReadByEpc.
        /// </summary>
        /// <param name="wrCmd">Custom command value to write</param>
        /// <param name="cmdBits">Bit length of command to transmit</param>
        /// <param name="wrBank">Target memory bank NUR_BANK_xx</param>
        /// <param name="bankBits">Number of bits to use in target bank. In standard this can be 8 or 32 depending on tag type.</param>
        /// <param name="passwd">Access / Kill password</param>
        /// <param name="secured">Use secured write</param>
        /// <param name="epc">EPC used as singulation mask</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">Write buffer to use</param>
        public void CustomWriteTagByEPC(uint wrCmd, byte cmdBits, uint wrBank, byte bankBits, uint passwd, bool secured, byte[] epc, uint wrAddress, byte[] wrBuffer)
        {
            // The whole array is written from offset 0, so no intermediate copy is made.
            CustomWriteTagByEPC(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, epc, wrAddress, wrBuffer, 0, wrBuffer.Length);

        }

        private CustomExchangeResponse CustomExchangeError(CustomExchangeResponse cer, string excString, byte[] tagBytes, int respLen)
        {
            // Success and tag-level errors (those IsTagError accepts) both return normally with
            // the tag reply copied out. The caller must still check cer.error in that case. Any
            // other error throws, with excString as the name.
            if (cer.error == 0 || IsTagError(cer.error))
            {
                cer.tagBytes = new byte[respLen];
                // The result is trimmed to the respLen bytes the native call reported. For
                // example, respLen 4 yields a 4-byte tagBytes taken from the front of the 128-byte
                // scratch buffer.
                Array.Copy(tagBytes, cer.tagBytes, respLen);
            }
            else
                throw new NurApiException(excString, cer.error);

            return cer;
        }
        
        /// <summary>
        /// Sends custom command, waits response, does CRC checks and gets tag response of the previously, singulated
        /// tag with given mask.
        /// </summary>
        /// <param name="passwd">Kill/Access passwd (unused)</param>
        /// <param name="secured">Memory access protection (Sec/Unsec) (unused)</param>
        /// <param name="sBank">Singulation memory bank NUR_BANK_xx</param>
        /// <param name="sAddress">Address in singulation bank (bit address)</param>
        /// <param name="sMaskBitLength">Singulation bit-mask length</param>
        /// <param name="sMask">Singulation bit-mask</param>
        /// <param name="cxcParams">Custom exchange commands (see NUR_CUSTOM_EXCHANGE)</param>
        public CustomExchangeResponse CustomExchangeSingulated(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, CustomExchangeParams cxcParams)
        {
            int respLen = 0;
            // This is a 128-byte scratch buffer for the tag reply. respLen is passed by ref and
            // reports how many of its bytes were filled.
            byte[] tagBytes = new byte[128];
            CustomExchangeResponse cer = new CustomExchangeResponse();

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // A non-zero result is not thrown here. CustomExchangeError decides whether to return
            // the reply or throw.
            cer.error = NurApiDll.NurApiCustomExchangeSingulated32(hApi, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, ref cxcParams, tagBytes, ref respLen);
            return CustomExchangeError(cer, "CustomExchangeSingulated32", tagBytes, respLen);
        }

        /// <summary>
        /// Sends custom command, waits response, does CRC checks and gets tag response of the previously singulated
        /// tag with given mask.
        /// </summary>
        /// <param name="passwd">Kill/Access passwd (unused)</param>
        /// <param name="secured">Memory access protection (Sec/Unsec) (unused)</param>
        /// <param name="sBank">Singulation memory bank NUR_BANK_xx</param>
        /// <param name="sAddress">Address in singulation bank (bit address)</param>
        /// <param name="sMaskBitLength">Singulation bit-mask length</param>
        /// <param name="sMask">Singulation bit-mask</param>
        /// <param name="txLen">Transmit length (bits)</param>
        /// <param name="rxLen">Expected receive length (0=don't care or use rx datavalid/timeout).</param>
        /// <param name="rxTimeout">Receive timeout in microseconds. 0 = module default.</param>
        /// <param name="asWrite">NUR_CE_xx flags</param>
        /// <param name="appendHandle">Append tag handle in transmit (overrides any other use)</param>
        /// <param name="xorRN16">Xor payload bits with RN16 (0=no RN16 use, otherwise bit count. If not appending RN16, tx length includes RN16 length).</param>
        /// <param name="txOnly">Do tx only without receiving</param>
        /// <param name="noTxCRC">Do not append CRC to tx bits</param>
        /// <param name="noRxCRC">Do not do RX CRC checking/stripping</param>
        /// <param name="txCRC5">Append CRC-5 to tx bits instead of CRC16 (txOnly must be false)</param>
        /// <param name="rxLenUnk">Receive unknown CRC-16 tagged length back (overrides regular rx len and timeout)</param>
        /// <param name="rxStripHandle">Strip rx packet top 16-bit handle (if not using rxLenUnknown)</param>
        /// <param name="bitBuffer">TX buffer</param>
        public CustomExchangeResponse CustomExchangeSingulated(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, ushort txLen, ushort rxLen, uint rxTimeout, bool asWrite, bool appendHandle, bool xorRN16, bool txOnly, bool noTxCRC, bool noRxCRC, bool txCRC5, bool rxLenUnk, bool rxStripHandle, byte[] bitBuffer)
        {
            int respLen = 0;
            byte[] tagBytes = new byte[128];
            CustomExchangeResponse cer = new CustomExchangeResponse();
            CustomExchangeParams cxcParams = new CustomExchangeParams();

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // Rejects a zero transmit length and an empty or oversized TX buffer. The limit of
            // 1024 bits matches the 128-byte bitBuffer allocated below: 128 bytes * 8 = 1024
            // passes, while 129 bytes = 1032 is rejected.
            if (txLen == 0 || bitBuffer == null || bitBuffer.Length == 0 || (bitBuffer.Length * 8) > 1024)
                throw new NurApiException("CustomExchangeSingulated, TX length / bit buffer error.");

            cxcParams.txLen = txLen;
            cxcParams.rxLen = rxLen;
            cxcParams.rxTimeout = rxTimeout;
            // Convert.ToUInt32 maps true to 1 and false to 0, which is the form each flag takes in
            // the params structure.
            cxcParams.asWrite = Convert.ToUInt32(asWrite);
            cxcParams.appendHandle = Convert.ToUInt32(appendHandle);
            cxcParams.xorRN16 = Convert.ToUInt32(xorRN16);
            cxcParams.txOnly = Convert.ToUInt32(txOnly);
            cxcParams.noTxCRC = Convert.ToUInt32(noTxCRC);
            cxcParams.noRxCRC = Convert.ToUInt32(noRxCRC);
            cxcParams.txCRC5 = Convert.ToUInt32(txCRC5);
            cxcParams.rxLenUnknown = Convert.ToUInt32(rxLenUnk);
            cxcParams.rxStripHandle = Convert.ToUInt32(rxStripHandle);

            // The structure always gets a fresh 128-byte buffer. The caller's bytes go at the
            // front and the rest stays zero; txLen, in bits, tells how much of it is transmitted.
            cxcParams.bitBuffer = new byte[128];
            bitBuffer.CopyTo(cxcParams.bitBuffer, 0);

            cer.error = NurApiDll.NurApiCustomExchangeSingulated32(hApi, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, ref cxcParams, tagBytes, ref respLen);
            return CustomExchangeError(cer, "CustomExchangeSingulated32", tagBytes, respLen);
        }

        /// <summary>
        /// Sends custom command, waits response, does CRC checks and gets tag response of the singulated tag with given epc.
        /// </summary>
        /// <param name="passwd">Kill/Access passwd (unused)</param>
        /// <param name="secured">Memory access protection (Sec/Unsec)(unused)</param>
        /// <param name="epc">Epc bytes used as singulation mask</param>
        /// <param name="cxcParams">Custom exchange commands (see NUR_CUSTOM_EXCHANGE)</param>
        public CustomExchangeResponse CustomExchangeByEPC(uint passwd, bool secured, byte[] epc, CustomExchangeParams cxcParams)
        {
            int respLen = 0;
            byte[] tagBytes = new byte[128];
            CustomExchangeResponse cer = new CustomExchangeResponse();

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // The EPC byte count is passed as uint. A null epc throws NullReferenceException here,
            // before the native call.
            cer.error = NurApiDll.NurApiCustomExchangeByEPC(hApi, passwd, secured, epc, (uint)epc.Length, ref cxcParams, tagBytes, ref respLen);
            return CustomExchangeError(cer, "CustomExchangeByEPC", tagBytes, respLen);
        }

        /// <summary>
        /// Sends custom command, waits response, does CRC checks and gets tag response of the singulated tag with given epc.
        /// </summary>
        /// <param name="passwd">Kill/Access passwd (unused)</param>
        /// <param name="secured">Memory access protection (Sec/Unsec)(unused)</param>
        /// <param name="epc">Epc bytes used as singulation mask</param>
        /// <param name="txLen">Transmit length (bits)</param>
        /// <param name="rxLen">Expected receive length (0=don't care or use rx datavalid/timeout).</param>
        /// <param name="rxTimeout">Receive timeout in microseconds. 0 = module default.</param>
        /// <param name="asWrite">NUR_CE_xx flags</param>
        /// <param name="appendHandle">Append tag handle in transmit (overrides any other use)</param>
        /// <param name="xorRN16">Xor payload bits with RN16 (0=no RN16 use, otherwise bit count. If not appending RN16, tx length includes RN16 length).</param>
        /// <param name="txOnly">Do tx only without receiving</param>
        /// <param name="noTxCRC">Do not append CRC to tx bits</param>
        /// <param name="noRxCRC">Do not do RX CRC checking/stripping</param>
        /// <param name="txCRC5">Append CRC-5 to tx bits instead of CRC16 (txOnly must be false)</param>
        /// <param name="rxLenUnk">Receive unknown CRC-16 tagged length back (overrides regular rx len and timeout)</param>
        /// <param name="rxStripHandle">Strip rx packet top 16-bit handle (if not using rxLenUnknown)</param>
        /// <param name="bitBuffer">TX buffer</param>
        public CustomExchangeResponse CustomExchangeByEPC(uint passwd, bool secured, byte[] epc, ushort txLen, ushort rxLen, uint rxTimeout, bool asWrite, bool appendHandle, bool xorRN16, bool txOnly, bool noTxCRC, bool noRxCRC, bool txCRC5, bool rxLenUnk, bool rxStripHandle, byte[] bitBuffer)
        {
            int respLen = 0;
            byte[] tagBytes = new byte[128];
            CustomExchangeResponse cer = new CustomExchangeResponse();
            CustomExchangeParams cxcParams = new CustomExchangeParams();

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // These are the same limits as the singulated overload: at most 128 bytes (1024 bits)
            // in the TX buffer, and txLen must be non-zero.
            if (txLen == 0 || bitBuffer == null || bitBuffer.Length == 0 || (bitBuffer.Length * 8) > 1024)
                throw new NurApiException("CustomExchangeSingulated, TX length / bit buffer error.");

            cxcParams.txLen = txLen;
            cxcParams.rxLen = rxLen;
            cxcParams.rxTimeout = rxTimeout;
            cxcParams.asWrite = Convert.ToUInt32(asWrite);
            cxcParams.appendHandle = Convert.ToUInt32(appendHandle);
            cxcParams.xorRN16 = Convert.ToUInt32(xorRN16);
            cxcParams.txOnly = Convert.ToUInt32(txOnly);
            cxcParams.noTxCRC = Convert.ToUInt32(noTxCRC);
            cxcParams.noRxCRC = Convert.ToUInt32(noRxCRC);
            cxcParams.txCRC5 = Convert.ToUInt32(txCRC5);
            cxcParams.rxLenUnknown = Convert.ToUInt32(rxLenUnk);
            cxcParams.rxStripHandle = Convert.ToUInt32(rxStripHandle);

            // Always 128 bytes, so the length check above guarantees the CopyTo fits.
            cxcParams.bitBuffer = new byte[128];
            bitBuffer.CopyTo(cxcParams.bitBuffer, 0);

            cer.error = NurApiDll.NurApiCustomExchangeByEPC(hApi, passwd, secured, epc, (uint)epc.Length, ref cxcParams, tagBytes, ref respLen);
            return CustomExchangeError(cer, "CustomExchangeByEPC", tagBytes, respLen);
        }

        /// <summary>
        /// Sends custom command, waits response, does CRC checks and gets tag response and tag array bytes.
        /// </summary>
        /// <param name="passwd">Kill/Access passwd (unused)</param>
        /// <param name="secured">Memory access protection (Sec/Unsec)(unused)</param>
        /// <param name="cxcParams">Custom exchange commands (see NUR_CUSTOM_EXCHANGE)</param>
        public CustomExchangeResponse CustomExchange(uint passwd, bool secured, CustomExchangeParams cxcParams)
        {
            int respLen = 0;
            byte[] tagBytes = new byte[128];
            CustomExchangeResponse cer = new CustomExchangeResponse();

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            cer.error = NurApiDll.NurApiCustomExchange32(hApi, passwd, secured, ref cxcParams, tagBytes, ref respLen);
            return CustomExchangeError(cer, "NurApiCustomExchange32", tagBytes, respLen);
        }

        /// <summary>
        /// Sends custom command, waits response, does CRC checks and gets tag response and tag array bytes.
        /// </summary>
        /// <param name="passwd">Kill/Access passwd (unused)</param>
        /// <param name="secured">Memory access protection (Sec/Unsec)(unused)</param>
        /// <param name="txLen">Transmit length (bits)</param>
        /// <param name="rxLen">Expected receive length (0=don't care or use rx datavalid/timeout).</param>
        /// <param name="rxTimeout">Receive timeout in microseconds. 0 = module default.</param>
        /// <param name="asWrite">NUR_CE_xx flags</param>
        /// <param name="appendHandle">Append tag handle in transmit (overrides any other use)</param>
        /// <param name="xorRN16">Xor payload bits with RN16 (0=no RN16 use, otherwise bit count. If not appending RN16, tx length includes RN16 length).</param>
        /// <param name="txOnly">Do tx only without receiving</param>
        /// <param name="noTxCRC">Do not append CRC to tx bits</param>
        /// <param name="noRxCRC">Do not do RX CRC checking/stripping</param>
        /// <param name="txCRC5">Append CRC-5 to tx bits instead of CRC16 (txOnly must be false)</param>
        /// <param name="rxLenUnk">Receive unknown CRC-16 tagged length back (overrides regular rx len and timeout)</param>
        /// <param name="rxStripHandle">Strip rx packet top 16-bit handle (if not using rxLenUnknown)</param>
        /// <param name="bitBuffer">TX buffer</param>
        public CustomExchangeResponse CustomExchange(uint passwd, bool secured, ushort txLen, ushort rxLen, uint rxTimeout, bool asWrite, bool appendHandle, bool xorRN16, bool txOnly, bool noTxCRC, bool noRxCRC, bool txCRC5, bool rxLenUnk, bool rxStripHandle, byte[] bitBuffer)
        {
            int respLen = 0;
            byte[] tagBytes = new byte[128];
            CustomExchangeResponse cer = new CustomExchangeResponse();
            CustomExchangeParams cxcParams = new CustomExchangeParams();

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // These are the same limits as the other overloads: at most 128 bytes (1024 bits) in
            // the TX buffer, and txLen must be non-zero.
            if (txLen == 0 || bitBuffer == null || bitBuffer.Length == 0 || (bitBuffer.Length * 8) > 1024)
                throw new NurApiException("CustomExchange, TX length / bit buffer error.");

            cxcParams.txLen = txLen;
            cxcParams.rxLen = rxLen;
            cxcParams.rxTimeout = rxTimeout;
            cxcParams.asWrite = Convert.ToUInt32(asWrite);
            cxcParams.appendHandle = Convert.ToUInt32(appendHandle);
            cxcParams.xorRN16 = Convert.ToUInt32(xorRN16);
            cxcParams.txOnly = Convert.ToUInt32(txOnly);
            cxcParams.noTxCRC = Convert.ToUInt32(noTxCRC);
            cxcParams.noRxCRC = Convert.ToUInt32(noRxCRC);
            cxcParams.txCRC5 = Convert.ToUInt32(txCRC5);
            cxcParams.rxLenUnknown = Convert.ToUInt32(rxLenUnk);
            cxcParams.rxStripHandle = Convert.ToUInt32(rxStripHandle);

            // Always 128 bytes, with unused bytes left zero after the caller's data is copied to
            // the front.
            cxcParams.bitBuffer = new byte[128];
            bitBuffer.CopyTo(cxcParams.bitBuffer, 0);

            cer.error = NurApiDll.NurApiCustomExchange32(hApi, passwd, secured, ref cxcParams, tagBytes, ref respLen);
            return CustomExchangeError(cer, "NurApiCustomExchange32", tagBytes, respLen);
        }

        /// <summary>
        /// Do an erase operation on singulated tags. Application must singulate the tag first.
        /// </summary>
        /// <param name="passwd">Kill / access password</param>
        /// <param name="secured">If true, use secured Access</param>
        /// <param name="sBank">Singulation membank (configures the mask to NurApi)</param>
        /// <param name="sAddress">Singulation address</param>
        /// <param name="sMaskBitLength">singulation mask length</param>
        /// <param name="sMask">singulation mask</param>
        /// <param name="erBank">Bank of the data to erase</param>
        /// <param name="erAddress">Address to erase</param>
        /// <param name="erWordCount">Number of words to erase</param>
        public void EraseSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, byte erBank, uint erAddress, byte erWordCount)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // Older native libraries are refused here, so the operation fails before the native
            // call is made.
            if (oldNative == true)
                throw new NurApiException("Operation not supported");

            int error = NurApiDll.NurApiEraseSingulatedTag32(hApi, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, erBank, erAddress, erWordCount);
            if (error != 0)
                throw new NurApiException("EraseSingulatedTag", error);
        }

        /// <summary>
        /// Do erase operation on tag with EPC.
        /// </summary>
        /// <param name="passwd">Kill / access password</param>
        /// <param name="secured">If true, use secured Access</param>
        /// <param name="epc">Tag's EPC, which is used for singulation</param>
        /// <param name="erBank">Bank of the data to erase</param>
        /// <param name="erAddress">Address to erase</param>
        /// <param name="erWordCount">Number of words to erase</param>
        public void EraseTagByEPC(uint passwd, bool secured, byte[] epc, byte erBank, uint erAddress, byte erWordCount)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (oldNative == true)
                throw new NurApiException("Operation not supported");

            // A fixed singulation bank and bit address are used, with the EPC itself as the mask.
            // Its bit length is the byte count times 8, so a 12-byte EPC gives 96 bits.
            int error = NurApiDll.NurApiEraseSingulatedTag32(hApi, passwd, secured, 1, 32, epc.Length * 8, epc, erBank, erAddress, erWordCount);
            if (error != 0)
                throw new NurApiException("EraseSingulatedTag", error);
        }

        /// <summary>
        /// Block write on a singulated tag
        /// </summary>
        /// <param name="passwd">Kill / access password</param>
        /// <param name="secured">If true, use secured Access</param>
        /// <param name="sBank">Singulation membank (configures the mask to NurApi)</param>
        /// <param name="sAddress">Singulation address</param>
        /// <param name="sMaskBitLength">singulation mask length</param>
        /// <param name="sMask">singulation mask</param>
        /// <param name="wrBank">Selected memory bank NUR_BANK_XXXX</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">This buffer contains wrLen * 16bit data words to write</param>
        /// <param name="wrBufferLen">Maximum number of 16bit words to write</param>
        /// <param name="blSize">Block size in 8 * 16 bit words (1..NUR_BLOCK_MAX_SIZE). Higher block sizes mean more power consumption in tags.</param>
        public void BlockWriteSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, byte wrBank, uint wrAddress, byte[] wrBuffer, int wrBufferLen, byte blSize)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (oldNative == true)
                throw new NurApiException("Operation not supported");

            int error = NurApiDll.NurApiBlockWriteSingulatedTag32(hApi, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, wrBank, wrAddress, wrBufferLen, wrBuffer, blSize);
            if (error != 0)
                throw new NurApiException("BlockWriteSingulatedTag", error);
        }

        /// <summary>
        /// Block write to singulated tag, with singulation mask. MaskBitLength will be mask array length * 8.
        /// </summary>
        /// <param name="passwd">Kill / access password</param>
        /// <param name="secured">If true, use secured Access</param>
        /// <param name="sBank">Singulation membank (configures the mask to NurApi)</param>
        /// <param name="sAddress">Singulation address</param>
        /// <param name="sMask">singulation mask</param>
        /// <param name="wrBank">Selected memory bank NUR_BANK_XXXX</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">This buffer contains wrLen * 16bit data words to write</param>
        /// <param name="blSize">Block size in 8 * 16 bit words (1..NUR_BLOCK_MAX_SIZE). Higher block sizes mean more power consumption in tags.</param>
        public void BlockWriteSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, byte[] sMask, byte wrBank, uint wrAddress, byte[] wrBuffer, byte blSize)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (oldNative == true)
                throw new NurApiException("Operation not supported");

            // The mask bit length is derived from the byte count; an 8-byte mask gives 64 bits.
            // The byte length of wrBuffer is passed as the write length, so the whole array is
            // written.
            int error = NurApiDll.NurApiBlockWriteSingulatedTag32(hApi, passwd, secured, sBank, sAddress, (sMask.Length * 8), sMask, wrBank, wrAddress, wrBuffer.Length, wrBuffer, blSize);
            if (error != 0)
                throw new NurApiException("BlockWriteSingulatedTag", error);
        }

        /// <summary>
        /// Block write data to tag by EPC
        /// </summary>
        /// <param name="passwd">Kill / access password</param>
        /// <param name="secured">If true, use secured Access</param>
        /// <param name="epcBuffer">EPC for tag searching</param>
        /// <param name="wrBank">Selected memory bank NUR_BANK_XXXX</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">This buffer contains wrLen * 16bit data words to write</param>
        /// <param name="blSize">Block size in 8 * 16 bit words (1..NUR_BLOCK_MAX_SIZE). Higher block sizes mean more power consumption in tags.</param>
        public void BlockWriteByEPC(uint passwd, bool secured, byte[] epcBuffer, byte wrBank, uint wrAddress, byte[] wrBuffer, byte blSize)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (oldNative == true)
                throw new NurApiException("Operation not supported");

            // The EPC byte count is passed as uint, and the whole wrBuffer is written. A null
            // epcBuffer or wrBuffer throws NullReferenceException here.
            int error = NurApiDll.NurApiBlockWriteByEPC(hApi, passwd, secured, epcBuffer, (uint)epcBuffer.Length, wrBank, wrAddress, wrBuffer.Length, wrBuffer, blSize);
            if (error != 0)
                throw new NurApiException("BlockWriteByEPC", error);
        }

        /// <summary>
        /// Block write data to tag tracked by BB tag tracking inventory.
        /// </summary>
        /// <param name="passwd">Kill / access password</param>
        /// <param name="secured">If true, use secured Access</param>
        /// <param name="wrBank">Selected memory bank NUR_BANK_XXXX</param>
        /// <param name="wrAddress">Tag memory address to start writing</param>
        /// <param name="wrBuffer">This buffer contains wrLen * 16bit data words to write</param>
        /// <param name="blSize">Block size in 8 * 16 bit words (1..NUR_BLOCK_MAX_SIZE). Higher block sizes mean more power consumption in tags.</param>
        public void BlockWriteTag(uint passwd, bool secured, byte wrBank, uint wrAddress, byte[] wrBuffer, byte blSize)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (oldNative == true)
                throw new NurApiException("Operation not supported");

            // The write length is wrBuffer's byte length, so the whole array is written.
            int error = NurApiDll.NurApiBlockWriteTag32(hApi, passwd, secured, wrBank, wrAddress, wrBuffer.Length, wrBuffer, blSize);
            if (error != 0)
                throw new NurApiException("BlockWriteTag", error);
        }

        /// <summary>
        /// This function asynchronously enumerates sets of EPC data. New data can be read via NurApiFetchEpcEnumData and 
        /// status is asked via NurApiGetEpcEnumStatus. Once EPC's are no longer needed NurApiStopEpcEnumeration
        /// needs to be called.
        /// </summary>
        /// <param name="eeInfo">Parameters of the EPC Enum operation</param>
        public void StartEPCEnumeration(EPCEnumInfo eeInfo)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (oldNative == true)
                throw new NurApiException("Operation not supported");

            // eeInfo is passed by ref to the native start call. After a successful start,
            // StopEPCEnumeration ends the enumeration.
            int error = NurApiDll.NurApiStartEPCEnumeration(hApi, ref eeInfo);
            if (error != 0)
                throw new NurApiException("StartEPCEnumeration", error);
        }

        /// <summary>
        /// This function stops simple EPC enumeration.
        /// </summary>
        public void StopEPCEnumeration()
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (oldNative == true)
                throw new NurApiException("Operation not supported");

            // This is refused on older native libraries, like the start call.
            int error = NurApiDll.NurApiStopEPCEnumeration(hApi);
            if (error != 0)
                throw new NurApiException("StopEPCEnumeration", error);
        }

        #endregion

        #region PRIVATE CLASS: NurApi functions

        /// <summary>
        /// Builds the parameter block shared by the permalock write methods. wMask always has
        /// MAX_BLOCKLOCK_WORDS entries whatever the length of lockMask, and the trailing entries
        /// stay zero. range is passed unchanged and is not derived from lockMask.
        /// </summary>
        private PermalockParam MakePermalockParam(uint bank, uint addr, uint range, ushort[] lockMask)
        {
            PermalockParam param = new PermalockParam();
            param.bank = bank;
            param.range = range;
            param.startAddr = addr;
            param.wMask = new ushort[MAX_BLOCKLOCK_WORDS];
            int i = 0;
            // Callers must check lockMask.Length <= MAX_BLOCKLOCK_WORDS first, because a longer
            // mask throws IndexOutOfRangeException here. For example, a 3-word mask fills wMask[0]
            // to wMask[2].
            foreach (ushort w in lockMask)
                param.wMask[i++] = w;

            return param;
        }

        /// <summary>
        /// Read protection memory lock bits.
        /// </summary>
        /// <param name="password">Established access/kill password</param>
        /// <param name="secured">True if secured access</param>
        /// <param name="bank">Target membank (host shall validate NUR_CAP_xx for target supported memory banks by module)</param>
        /// <param name="addr">Starting block to read</param>
        /// <param name="range">Block range to read. If this is 0 or more than is valid, all blocks in membank from addr will be read.</param>
        /// <returns>Read lock bits</returns>
        public ushort[] ReadPermalock(uint password, bool secured, uint bank, uint addr, uint range)
        {
            ushort[] returnValues = null;

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            // Permalock operations need native version 160 or newer. Older libraries are refused
            // here, before any native call.
            if (mNativeVersion < 160) // operation not supported
                throw new NurApiException("Not supported by NurApi.dll");

            int error;
            PermalockResp resp = new PermalockResp();
            PermalockParam param = new PermalockParam();

            // lockStates is preallocated to MAX_BLOCKLOCK_WORDS so the native call has room for
            // the lock words. param.wMask is left unset for reads.
            resp.lockStates = new ushort[MAX_BLOCKLOCK_WORDS];
            param.bank = bank;
            param.range = range;
            param.startAddr = addr;

            error = NurApiDll.NurApiReadPermalock(hApi, password, secured, ref param, ref resp);
            if (error != 0)
                throw new NurApiException("ReadPermalock", error);

            // Only the first nBlocks entries are returned; for example, nBlocks 2 returns
            // lockStates[0] and lockStates[1]. nBlocks 0 gives an empty array, never null.
            returnValues = new ushort[resp.nBlocks];
            for (int i = 0; i < resp.nBlocks; i++)
                returnValues[i] = resp.lockStates[i];

            return returnValues;
        }

        /// <summary>
        /// Read protection memory lock bits for tag identified by EPC.
        /// </summary>
        /// <param name="password">Established access/kill password</param>
        /// <param name="secured">True if secured access</param>
        /// <param name="epc">EPC for singulation</param>
        /// <param name="bank">Target membank (host shall validate NUR_CAP_xx for target supported memory banks by module)</param>
        /// <param name="addr">Starting block to read</param>
        /// <param name="range">Block range to read. If this is 0 or more than is valid, all blocks in membank from addr will be read.</param>
        /// <returns>Read lock bits</returns>
        public ushort[] ReadPermalockByEPC(uint password, bool secured, byte[] epc, uint bank, uint addr, uint range)
        {
            ushort[] returnValues = null;

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (mNativeVersion < 160) // operation not supported
                throw new NurApiException("Not supported by NurApi.dll");

            int error;
            PermalockResp resp = new PermalockResp();
            PermalockParam param = new PermalockParam();

            resp.lockStates = new ushort[MAX_BLOCKLOCK_WORDS];
            param.bank = bank;
            param.range = range;
            param.startAddr = addr;

            error = NurApiDll.NurApiReadPermalockByEPC(hApi, password, secured, epc, (uint)epc.Length, ref param, ref resp);
            if (error != 0)
                throw new NurApiException("ReadPermalockByEPC", error);

            // Trimmed to nBlocks in the same way as ReadPermalock.
            returnValues = new ushort[resp.nBlocks];
            for (int i = 0; i < resp.nBlocks; i++)
                returnValues[i] = resp.lockStates[i];

            return returnValues;
        }

        /// <summary>
        /// Read protection memory lock bits for singulated tag.
        /// </summary>
        /// <param name="password">Established access/kill password</param>
        /// <param name="secured">True if secured access</param>
        /// <param name="sBank">Singulation mask membank (as NUR_BANK_xxx)</param>
        /// <param name="sAddress">Singulation mask bit address</param>
        /// <param name="sMaskBitLength">Number of bits to match singulated tag</param>
        /// <param name="sMask">Singulation mask bit array</param>
        /// <param name="bank">Target membank (host shall validate NUR_CAP_xx for target supported memory banks by module)</param>
        /// <param name="addr">Starting block to read</param>
        /// <param name="range">Block range to read. If this is 0 or more than is valid, all blocks in membank from addr will be read.</param>
        /// <returns>Read lock bits</returns>
        public ushort[] ReadPermalockSingulated(uint password, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, uint bank, uint addr, uint range)
        {
            ushort[] returnValues = null;

            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (mNativeVersion < 160) // operation not supported
                throw new NurApiException("Not supported by NurApi.dll");

            int error;
            PermalockResp resp = new PermalockResp();
            PermalockParam param = new PermalockParam();

            resp.lockStates = new ushort[MAX_BLOCKLOCK_WORDS];
            param.bank = bank;
            param.range = range;
            param.startAddr = addr;

            error = NurApiDll.NurApiReadPermalockSingulated32(hApi, password, secured, sBank, sAddress, sMaskBitLength, sMask, ref param, ref resp);
            if (error != 0)
                throw new NurApiException("ReadPermalockSingulated", error);

            // Trimmed to nBlocks in the same way as ReadPermalock.
            returnValues = new ushort[resp.nBlocks];
            for (int i = 0; i < resp.nBlocks; i++)
                returnValues[i] = resp.lockStates[i];

            return returnValues;
        }

        /// <summary>
        /// Write protect memory blocks. In running tag tracking state this command will be sent to the target EPC.
        /// </summary>
        /// <param name="password">Established access/kill password</param>
        /// <param name="secured">True if secured access</param>
        /// <param name="bank">Target membank (0-3, NUR_BANK_xxxx)</param>
        /// <param name="addr">Block starting address (address granularity depends from module type)</param>
        /// <param name="range">Block range out of addr base address. If this is 1, only single block is written.</param>
        /// <param name="lockMask"> Array of 16-bit values defining protection or permission states for individual blocks, starting from bit 0 LSB for block (start_addr). LSB (bit0) = Permalock status. Set to 1 to enable permanent lock for the block.
        /// 
        /// LSB + 1 (bit1) = Currently Read-locked status. Set to 1 to enable read-locking the block until next power-up
        /// 
        /// LSB + 2 (bit2) = Read-lock permanent permission. Set to 1 to enable permanent permission for changing read lock for the block
        /// 
        /// LSB + 3 (bit3) = Reserved field</param>
        public void BlockPermalock(uint password, bool secured, uint bank, uint addr, uint range, ushort[] lockMask)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (mNativeVersion < 160) // operation not supported
                throw new NurApiException("Not supported by NurApi.dll");

            // Null, empty or too-long masks are rejected before MakePermalockParam copies into its
            // fixed-size array. No native call is made for them.
            if (lockMask == null || lockMask.Length == 0 || lockMask.Length > MAX_BLOCKLOCK_WORDS)
                throw new NurApiException("BlockPermalock", (int)ErrorCodes.INVALID_PARAMETER);

            int error;
            PermalockParam param = MakePermalockParam(bank, addr, range, lockMask);

            // The parameter block already holds the copied mask, so changes to lockMask after this
            // point do not affect the call.
            error = NurApiDll.NurApiPermalock(hApi, password, secured, ref param);
            if (error != 0)
                throw new NurApiException("BlockPermalock", error);
        }

        /// <summary>
        /// Write protect memory blocks for the target identified by the EPC.
        /// </summary>
        /// <param name="password">Established access/kill password</param>
        /// <param name="secured">True if secured access</param>
        /// <param name="epc">EPC for singulation</param>
        /// <param name="bank">Target membank (0-3, NUR_BANK_xxxx)</param>
        /// <param name="addr">Block starting address (address granularity depends from module type)</param>
        /// <param name="range">Block range out of addr base address. If this is 1, only single block is written.</param>
        /// <param name="lockMask"> Array of 16-bit values defining protection or permission states for individual blocks, starting from bit 0 LSB for block (start_addr). LSB (bit0) = Permalock status. Set to 1 to enable permanent lock for the block.
        /// 
        /// LSB + 1 (bit1) = Currently Read-locked status. Set to 1 to enable read-locking the block until next power-up
        /// 
        /// LSB + 2 (bit2) = Read-lock permanent permission. Set to 1 to enable permanent permission for changing read lock for the block
        /// 
        /// LSB + 3 (bit3) = Reserved field</param>
        public void BlockPermalockByEPC(uint password, bool secured, byte[] epc, uint bank, uint addr, uint range, ushort[] lockMask)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (mNativeVersion < 160) // operation not supported
                throw new NurApiException("Not supported by NurApi.dll");

            // These are the same mask limits as BlockPermalock, checked before the fixed-size
            // copy.
            if (lockMask == null || lockMask.Length == 0 || lockMask.Length > MAX_BLOCKLOCK_WORDS)
                throw new NurApiException("BlockPermalockByEPC", (int)ErrorCodes.INVALID_PARAMETER);

            int error;
            PermalockParam param = MakePermalockParam(bank, addr, range, lockMask);

            // The EPC byte count is passed as uint. A null epc throws NullReferenceException
            // before the native call.
            error = NurApiDll.NurApiPermalockByEPC(hApi, password, secured, epc, (uint)epc.Length, ref param);
            if (error != 0)
                throw new NurApiException("BlockPermalockByEPC", error);
        }

        /// <summary>
        /// Write protect memory blocks for the singulated target identified by the singulation mask.
        /// </summary>
        /// <param name="password">Established access/kill password</param>
        /// <param name="secured">True if secured access</param>
        /// <param name="sBank">Singulation mask membank (as NUR_BANK_xxx)</param>
        /// <param name="sAddress">Singulation mask bit address</param>
        /// <param name="sMaskBitLength">Number of bits to match singulated tag</param>
        /// <param name="sMask">Singulation mask bit array</param>
        /// <param name="bank">Target membank (0-3, NUR_BANK_xxxx)</param>
        /// <param name="addr">Block starting address (address granularity depends from module type)</param>
        /// <param name="range">Block range out of addr base address. If this is 1, only single block is written.</param>
        /// <param name="lockMask"> Array of 16-bit values defining protection or permission states for individual blocks, starting from bit 0 LSB for block (start_addr). LSB (bit0) = Permalock status. Set to 1 to enable permanent lock for the block.
        /// 
        /// LSB + 1 (bit1) = Currently Read-locked status. Set to 1 to enable read-locking the block until next power-up
        /// 
        /// LSB + 2 (bit2) = Read-lock permanent permission. Set to 1 to enable permanent permission for changing read lock for the block
        /// 
        /// LSB + 3 (bit3) = Reserved field</param>
        public void BlockPermalockSingulated(uint password, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, uint bank, uint addr, uint range, ushort[] lockMask)
        {
            if (hApi == NurApi.INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");

            if (mNativeVersion < 160) // operation not supported
                throw new NurApiException("Not supported by NurApi.dll");

            // These are the same mask limits as BlockPermalock, checked before the fixed-size
            // copy.
            if (lockMask == null || lockMask.Length == 0 || lockMask.Length > MAX_BLOCKLOCK_WORDS)
                throw new NurApiException("BlockPermalockByEPC", (int)ErrorCodes.INVALID_PARAMETER);

            int error;
            PermalockParam param = MakePermalockParam(bank, addr, range, lockMask);

            // The singulation mask is passed unchanged alongside the permalock parameter block.
            error = NurApiDll.NurApiPermalockSingulated32(hApi, password, secured, sBank, sAddress, sMaskBitLength, sMask, ref param);
            if (error != 0)
                throw new NurApiException("BlockPermalockByEPC", error);
        }


        #endregion


        #region PRIVATE CLASS: Tag tracking events

        /// <summary>
        /// Allocates buffer for the usage by TT update scan and update events. Buffer are reused
        /// (grow only) during these operations to lower .NET / Compact Framework heap fragmentation issues and
        /// never released until NUR API object is destroyed.
        /// </summary>
        /// <param name="neededSize">Size in bytes</param>
        /// <returns>Allocated buffer</returns>
        private IntPtr AllocUpdateTTMem(int neededSize)
        {
            // The buffer only grows. A request no larger than the current size reuses the same
            // block, so shrinking never reallocates.
            if (hTTUpdateTagStorageMemLen < neededSize)
            {
                // The old block is freed before the new one is allocated, and its contents are not
                // carried over to the new block.
                if (hTTUpdateTagStorageMem != IntPtr.Zero)
                    Marshal.FreeHGlobal(hTTUpdateTagStorageMem);

                // The object keeps ownership of this memory. Callers must not free the returned
                // pointer, and it becomes invalid after the next call that grows the buffer.
                hTTUpdateTagStorageMem = Marshal.AllocHGlobal(neededSize);
                hTTUpdateTagStorageMemLen = neededSize;
            }

            return hTTUpdateTagStorageMem;
        }

        /// <summary>
        /// Returs list of tag tracking detected tags with optional event mask filtering enabled.
        /// </summary>
        /// <param name="events">Event mask of just new tags (NUR_TAG_EVENT_NEW), tags that were lost (NUR_TAG_EVENT_LOST) or all (0).</param>
        /// <returns>List of tag tracking detected tags.</returns>
        public List<TagTrackingTag> GetTagTrackingTags(int events)
        {
            // The list is created up front, so the no-entries path can return it empty.
            List<TagTrackingTag> tags = new List<TagTrackingTag>();
            int entries = 0;
            int tagSize;

            // The stride between entries must match the layout the native library writes. It comes
            // from the marshaled size of the current structure and shrinks by 256 bytes for older
            // libraries.
            tagSize = Marshal.SizeOf(typeof(TagTrackingTag));

            // Older native library uses the smaller version of the TagTrackingTag structure.
            if (mNativeVersion < 184)
                tagSize -= 256;


            // This first pass is only used to learn how many entries exist, so the buffer below
            // can be sized. It passes a null buffer and event mask 0, and its return code is not
            // checked.
            NurApiDll.NurApiTagTrackingGetTags(hApi, 0, IntPtr.Zero, ref entries, tagSize);

            // With no tracked tags, nothing is allocated and an empty list is returned, not null.
            if (entries == 0)
                return tags;

            // Example: 5 entries need 5 * tagSize bytes. The buffer is shared and grow-only, so
            // its contents are only valid until the next call that reuses it.
            IntPtr ttEventMem = AllocUpdateTTMem(entries * tagSize);
            // entries is passed by ref again, and this call applies the caller's event mask. The
            // loop walks the count that this call reports, not the count from the first pass.
            int error = NurApiDll.NurApiTagTrackingGetTags(hApi, events, ttEventMem, ref entries, tagSize);
            // A native error here returns null instead of throwing, which differs from the other
            // methods in this class. Callers must tell null apart from an empty list.
            if (error != 0)
                return null;



            for (int i = 0; i < entries; i++)
            {

                // Entry i starts at base + tagSize * i, for example entry 2 at base + 2 * tagSize.
                // ToInt64 keeps the pointer arithmetic valid in both 32-bit and 64-bit processes.
                IntPtr entry = new IntPtr(ttEventMem.ToInt64() + (tagSize * i));
                TagTrackingTag t;
                // This must use the same version test as the stride above. If the two disagreed,
                // every entry after the first would be read at the wrong offset.
                if (mNativeVersion < 184)
                {
                    // The older layout is marshaled as its own type and copied field by field.
                    // Fields of TagTrackingTag that the older layout lacks keep their default
                    // values.
                    TagTrackingTag_v1 ttv1 = (TagTrackingTag_v1)Marshal.PtrToStructure(entry, typeof(TagTrackingTag_v1));
                    t = new TagTrackingTag();
                    t.changedEvents = ttv1.changedEvents;
                    t.directionTTIO = ttv1.directionTTIO;
                    t.epc = ttv1.epc;
                    t.epcLen = ttv1.epcLen;
                    t.firstTTIOReadSource = ttv1.firstTTIOReadSource;
                    t.lastSeenTime = ttv1.lastSeenTime;
                    t.lastUpdateTime = ttv1.lastUpdateTime;
                    t.maxRssi = ttv1.maxRssi;
                    t.maxRssiAnt = ttv1.maxRssiAnt;
                    t.maxScaledRssi = ttv1.maxScaledRssi;
                    t.prevSector = ttv1.prevSector;
                    t.rssi = ttv1.rssi;
                    t.secondTTIOReadSource = ttv1.secondTTIOReadSource;
                    t.sector = ttv1.sector;
                    t.visible = ttv1.visible;
                    t.X = ttv1.X;
                    t.Y = ttv1.Y;
                }
                else
                    t = (TagTrackingTag)Marshal.PtrToStructure(entry, typeof(TagTrackingTag));

                // Entries are appended in the order the native buffer holds them.
                tags.Add(t);
            }

            return tags;
        }

        /// <summary>
        /// Deligates tag tracking scan event to the outside event handler.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="data"></param>
        private void HandleTagTrackingScanEvent(uint timestamp, byte[] data)
        {
            // The delegate is copied to a local first. A handler removed on another thread between
            // the null check and the call then cannot cause a NullReferenceException. The snapshot
            // stays valid because add and remove always build new delegates.
            EventHandler<TagTrackingScanEventArgs> temp = this.tagTrackingScanEvent;
            if (temp != null)
            {
                // The event data is converted only when there is at least one subscriber.
                TagTrackingScanEventData eventData = ArrayToStruct<NurApi.TagTrackingScanEventData>(data);
                TagTrackingScanEventArgs args = new TagTrackingScanEventArgs(timestamp, eventData);
                // Handlers run synchronously on the thread that raised this event, so a slow
                // handler delays the return of this call.
                temp(this, args);
            }

        }

        /// <summary>
        /// Deligates tag tracking change event to the outside event handler.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="data"></param>
        private void HandleTagTrackingEvent(uint timestamp, byte[] data)
        {
            // This uses the same snapshot pattern as the scan event, for the same reason.
            EventHandler<TagTrackingChangeEventArgs> temp = this.tagTrackingChangeEvent;
            if (temp != null)
            {
                TagTrackingEventData eventData = ArrayToStruct<NurApi.TagTrackingEventData>(data);
                // This fetches the changed tags with the event's own mask. That makes native calls
                // and reuses the shared tracking buffer from inside the event path. The tag list
                // passed to handlers is null if that fetch fails.
                TagTrackingChangeEventArgs args = new TagTrackingChangeEventArgs(timestamp, eventData, GetTagTrackingTags(eventData.changedEventMask));
                temp(this, args);
            }
        }

        #endregion

        #region PUBLIC CLASS: Events


        /// <summary>
        /// Event indicating a tag tracking scan.
        /// </summary>
        public event EventHandler<NurApi.TagTrackingScanEventArgs> TagTrackingScanEvent
        {
            // Synchronized locks on this instance. Concurrent add and remove calls therefore
            // cannot lose a subscription between reading and writing the delegate field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.tagTrackingScanEvent = (EventHandler<NurApi.TagTrackingScanEventArgs>)Delegate.Combine(this.tagTrackingScanEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.tagTrackingScanEvent = (EventHandler<NurApi.TagTrackingScanEventArgs>)Delegate.Remove(this.tagTrackingScanEvent, value); }
        }

        /// <summary>
        /// Event indicating that a tag that was being tracked has changed.
        /// </summary>
        public event EventHandler<NurApi.TagTrackingChangeEventArgs> TagTrackingChangeEvent
        {
            // This uses the same locking as the scan event accessors, so change-event
            // subscriptions are also serialized.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.tagTrackingChangeEvent = (EventHandler<NurApi.TagTrackingChangeEventArgs>)Delegate.Combine(this.tagTrackingChangeEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.tagTrackingChangeEvent = (EventHandler<NurApi.TagTrackingChangeEventArgs>)Delegate.Remove(this.tagTrackingChangeEvent, value); }
        }


        #endregion

    }
}
