using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace BrideVik.Online.ControlLogix.Standard;

/// <summary>
/// Builds replies in memory for Multiple Service Packet requests, so parsing can be tried without a
/// controller.
/// </summary>
internal static class MultipleServiceTestServer
{
    /// <summary>
    /// Expects the layout from BuildBulkReadRequest. Every service is answered with random DINT
    /// values.
    /// </summary>
    public static ReplyPacket CreateDemoReply(byte[] bulkReadRequest)
    {
        if (bulkReadRequest == null || bulkReadRequest.Length < 8)
            throw new ArgumentException("Invalid bulkReadRequest packet");

        var offset = 0;
        var log = new List<string>();

        // **1. Read CIP Header**
        var cipService = bulkReadRequest[offset++];
        log.Add($"Request Service: {cipService:X2}  // 0x0A (Multiple Service Packet)");

        var cipPathSize = bulkReadRequest[offset++];
        log.Add($"Request Path Size: {cipPathSize:X2}  // Path Size in Words");

        var cipPathSegment1 = bulkReadRequest[offset++];
        var cipPathSegment2 = bulkReadRequest[offset++];
        var cipPathSegment3 = bulkReadRequest[offset++];
        var cipPathSegment4 = bulkReadRequest[offset++];
        log.Add(
            $"Request Path: {cipPathSegment1:X2} {cipPathSegment2:X2} {cipPathSegment3:X2} {cipPathSegment4:X2}  // Message Router"
        );

        // **2. Read Reserved Byte**
        var reserved = bulkReadRequest[offset];
        // This byte is the low byte of the count written by BuildBulkReadRequest, so it is read
        // without advancing past it.
        log.Add($"Reserved Byte: {reserved:X2}  // Must be 0x00");

        // **3. Read Number of Services**
        // The service offsets count from this field.
        var requestBaseOffset = offset;
        var tagCount = BitConverter.ToUInt16(bulkReadRequest, offset);
        offset += 2;
        log.Add($"Number of Services: {tagCount}  // {tagCount} CIP Requests");

        // **4. Read Offsets**
        var tagOffsets = new ushort[tagCount];
        for (var i = 0; i < tagCount; i++)
        {
            tagOffsets[i] = BitConverter.ToUInt16(bulkReadRequest, offset);
            log.Add($"Offset[{i}]: {tagOffsets[i]:X4}  // Position in Data");
            offset += 2;
        }

        // **5. Process CIP Read Requests**
        var cipResponses = new List<byte[]>();

        for (var i = 0; i < tagCount; i++)
        {
            var tagOffset = requestBaseOffset + tagOffsets[i];
            // A service with an out-of-range offset is answered with an error reply (general
            // status 0x13, not enough data), so every announced service has a response.
            if (tagOffset >= bulkReadRequest.Length)
            {
                log.Add($"ERROR: Offset {tagOffset:X4} is out of range!");
                cipResponses.Add(new byte[] { 0xCC, 0x00, 0x13, 0x00 });
                continue;
            }

            var cipServiceType = bulkReadRequest[tagOffset++];
            log.Add($"Service[{i}]: {cipServiceType:X2}  // 0x4C (Read Tag)");

            // **Extract Tag Name**
            var tagNameLength = bulkReadRequest[tagOffset++] * 2;
            var tagNameBytes = new byte[tagNameLength];
            Buffer.BlockCopy(bulkReadRequest, tagOffset, tagNameBytes, 0, tagNameLength);
            tagOffset += tagNameLength;
            // Removing zero bytes drops padding, but segment bytes are kept in the logged name.
            var tagName = Encoding.ASCII.GetString(tagNameBytes.Where(_ => _ > 0).ToArray());
            log.Add($"Tag[{i}]: {tagName}  // Read Request for {tagName}");

            // **Extract Element Count**
            var elementCount = BitConverter.ToUInt16(bulkReadRequest, tagOffset);
            tagOffset += 2;
            log.Add($"Element Count[{i}]: {elementCount}");

            // **Generate Random Data**
            var respData = new byte[elementCount * 4];
            // A new Random is created for each tag; instances made in quick succession can give
            // the same values.
            var rnd = new Random();
            for (var j = 0; j < elementCount; j++)
                Buffer.BlockCopy(BitConverter.GetBytes(rnd.Next(0, 1000)), 0, respData, j * 4, 4);

            // **Construct CIP Read Response**
            var cipResponse = new List<byte>();
            cipResponse.Add(0xCC);
            cipResponse.Add(0x00);
            cipResponse.Add(0x00); // General status
            cipResponse.Add(0x00); // Extended status size
            cipResponse.Add(0xC4);
            cipResponse.Add(0x00);
            cipResponse.AddRange(respData);

            cipResponses.Add(cipResponse.ToArray());
        }

        // **6. Construct CIP Response Packet**
        var cipResponseData = new List<byte>();
        cipResponseData.Add(0x8A);
        cipResponseData.Add(0x00);
        cipResponseData.Add(0x00);
        cipResponseData.Add(0x00);
        // Only the low byte of the count is written.
        cipResponseData.Add((byte)tagCount);
        cipResponseData.Add(0x00);

        // These offsets count from the count field, as ParseBulkReadResponse adds them
        // to the position of the count field.
        var responseDataStartOffset = 2 + tagCount * 2;

        var offsetAdjust = responseDataStartOffset;
        for (var i = 0; i < tagCount; i++)
        {
            cipResponseData.Add((byte)(offsetAdjust & 0xFF));
            cipResponseData.Add((byte)((offsetAdjust >> 8) & 0xFF));
            offsetAdjust += cipResponses[i].Length;
        }

        foreach (var response in cipResponses)
            cipResponseData.AddRange(response);

        // **7. Construct Encapsulation Packet**
        var replyPacket = new ReplyPacket
        {
            Command = 0x0000,
            Status = 0x0000,
            DataLength = (uint)cipResponseData.Count,
            Data = cipResponseData.ToArray()
        };

        foreach (var logLine in log)
            Debug.WriteLine(logLine);

        return replyPacket;
    }

    private static string DecodeTagName(byte[] request, int startOffset, int length)
    {
        var tagNameBytes = new List<byte>();
        var currentOffset = startOffset;

        while (currentOffset < startOffset + length)
        {
            var b = request[currentOffset++];

            // The high bit is cleared, so every byte decodes as 7-bit ASCII.
            if ((b & 0x80) != 0)
                b &= 0x7F; // Mask out the high bit (part of string encoding)

            tagNameBytes.Add(b);
        }

        return Encoding.ASCII.GetString(tagNameBytes.ToArray()).TrimEnd('\0');
    }

    private static byte[] CreateFakeTagResponse(string tagName, ushort elementCount, Random random)
    {
        var respData = new List<byte>();

        // CIP Read Data Service Reply
        respData.Add(0xCC); // CIP_ReadData Reply
        respData.Add(0x00); // Reserved
        respData.Add(0x00); // General status
        respData.Add(0x00); // Extended status size
        respData.Add(0xC4); // Example Data Type (4-byte DINT)
        respData.Add(0x00);

        for (var i = 0; i < elementCount; i++)
        {
            var fakeValue = random.Next(int.MinValue, int.MaxValue);
            respData.AddRange(BitConverter.GetBytes(fakeValue));
        }

        return respData.ToArray();
    }
}
