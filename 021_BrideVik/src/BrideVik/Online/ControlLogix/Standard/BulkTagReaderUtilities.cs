/*
 * Reads many ControlLogix tag values over an open connected session, preferring one CIP Multiple
 * Service Packet per batch and falling back to one read per tag. BulkReadTags merges requests that
 * share an address and element count. BulkReadFullTags sends arrays and registered large tags to
 * single reads. TryBulkReads batches the rest, builds each packet with BuildBulkReadRequest, sends
 * it and decodes the reply with ParseBulkReadResponse. Results land in each CipTagValue's Value,
 * and bit addresses are cut out of the merged value afterwards. The LargeTagsHolder is state
 * shared across calls: once its IsMultipleServiceRequestDenied flag is set, later reads through it
 * go tag by tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrideVik.Online.ControlLogix._Utilities;
using TalbeTor.HmiScreen.Online.Communication;
using TalbeTor.HmiScreen.Online.Tags;

namespace BrideVik.Online.ControlLogix.Standard;

/// <summary>
/// Stateless helpers; anything that must outlive a call is kept in the LargeTagsHolder passed in.
/// </summary>
internal static class BulkTagReaderUtilities
{
    /// <summary>
    /// Fills Value on the tags passed in. Tags sharing NamePartWithElementCount are read once
    /// through one CollectiveCipTagValue, so two bit addresses on the same value cost a single
    /// read. Failures while reading and splitting are logged and turned into Error values.
    /// </summary>
    public static void BulkReadTags(CipTagValue[] tags, Session activeSession, LargeTagsHolder largeTagsHolder)
    {
        // A bit address and its plain address share one key here, because the key is built from
        // NamePart, which drops the bit part.
        var collectiveTags = new Dictionary<string, CollectiveCipTagValue>();

        foreach (var tag in tags)
        {
            if (collectiveTags.ContainsKey(tag.NamePartWithElementCount))
                collectiveTags[tag.NamePartWithElementCount].Tags.Add(tag);
            else
            {
                // The collective tag is built from NamePart, so it reads the whole value without
                // the bit part; the original tags only receive results.
                var collectiveTag = new CollectiveCipTagValue(tag.NamePart, tag.ElementCount);
                collectiveTag.Tags.Add(tag);
                collectiveTags.Add(tag.NamePartWithElementCount, collectiveTag);
            }
        }

        var collectiveCipTagValues = collectiveTags.Values.ToArray();

        try
        {
            // Exceptions here are only logged, including ArgumentNullException for a missing
            // session or holder; collective tags left without a Value become Error below.
            BulkReadFullTags(collectiveCipTagValues.Cast<CipTagValue>().ToArray(), activeSession, largeTagsHolder);
        }
        catch (Exception e)
        {
            AppTracer.WriteLine(e);
        }

        foreach (var toArray in collectiveCipTagValues)
        {
            foreach (var tagValue in toArray.Tags)
            {
                try
                {
                    // Null means the collective tag was never read, for example after an exception
                    // above.
                    if (toArray.Value == null || toArray.Value.HasError)
                        tagValue.Value = new TagValue(TagValueResultType.Error);
                    else
                    {
                        if (tagValue.BitPart == null)
                            tagValue.Value = toArray.Value;
                        else
                        {
                            var bitPart = (int)tagValue.BitPart;

                            // GetBit takes the bit numbered BitPart out of the raw bytes; a false
                            // result is reported as TagMissing.
                            var success = OnlineUtilities.GetBit(toArray.Value.RawValue, bitPart, out var bit);

                            if (!success)
                                tagValue.Value = new TagValue(TagValueResultType.TagMissing);
                            else
                            {
                                // The bit is returned as a one-byte value of type code 0xC1,
                                // holding 1 when set and 0 when clear.
                                var newTagValue = new TagValue(0xC1u, new[] { (byte)(bit ? 1 : 0) });
                                tagValue.Value = newTagValue;
                            }
                        }                       
                    }
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    // A failure on one member marks only that member; the rest of the group is
                    // still processed.
                    tagValue.Value = new TagValue(TagValueResultType.Error);
                }
            }
        }
    }

    /// <summary>
    /// Precondition checks throw, but a null or empty tag list is a no-op. Arrays and registered
    /// large tags go to single reads first, then the remaining tags go to batched reads.
    /// </summary>
    private static void BulkReadFullTags(CipTagValue[] tags, Session activeSession, LargeTagsHolder largeTagsHolder)
    {
        if (activeSession == null)
            throw new ArgumentNullException(nameof(activeSession));
        if (largeTagsHolder == null)
            throw new ArgumentNullException(nameof(largeTagsHolder));

        if (tags == null || tags.Length == 0) // no request if no tag is requested
            return;

        // Once multiple service requests are denied for this holder, no batch is attempted again.
        if (largeTagsHolder.IsMultipleServiceRequestDenied)
        {
            ForceSingleReads(tags, activeSession);
            return;
        }

        var regularTags = new List<CipTagValue>();
        var singleTags = new List<CipTagValue>();

        foreach (var tag in tags)
        {
            // An element count above 1, or a tag registered as large by TryBulkReads, is read
            // alone; only single-element, unregistered tags are batched.
            if (tag.ElementCount > 1 || largeTagsHolder.IsRegistered(tag.TagAddress))
                singleTags.Add(tag);
            else
                regularTags.Add(tag);
        }

        if (singleTags.Count > 0)
            ForceSingleReads(singleTags.ToArray(), activeSession);

        if (regularTags.Count > 0)
            TryBulkReads(regularTags, activeSession, largeTagsHolder);
    }

    /// <summary>
    /// Builds a Multiple Service Packet request addressed to the Message Router, with a service
    /// count, one offset per embedded read, then the reads themselves.
    /// </summary>
    private static byte[] BuildBulkReadRequest(List<CipTagValue> tagBatch)
    {
        var packet = new List<byte>();

        // **Multiple Service Packet Header**
        packet.Add((byte)Constants.ControlNetService.CIP_MultipleServiceRequest); // 0x0A (Multiple Service Packet)
        // The size of 2 words covers the four path bytes that follow: logical class segment 0x20
        // 0x02 and logical instance segment 0x24 0x01.
        packet.Add(0x02); // Path Size
        packet.Add(0x20); // Partial Request Path
        packet.Add(0x02);
        packet.Add(0x24);
        packet.Add(0x01);

        // **Number of CIP Requests**
        packet.Add((byte)tagBatch.Count);
        // The count is a little-endian 16-bit value with the high byte fixed at 0.
        // SplitTagsIntoBatches estimates at least 8 bytes per tag, so with the 480-byte limit a
        // batch holds at most 59 tags, and the low byte is enough.
        packet.Add(0x00);

        // **Generate and Encode Individual CIP Read Requests**
        var readRequests = new List<byte[]>();

        // Offsets count from the service count field: 2 bytes for the count and 2 per offset. With
        // 3 tags the first read starts at 2 + 3*2 = 8, and each later one follows the previous
        // request's length.
        var offsetCounter = 2 + tagBatch.Count * 2; // Start offset (after headers)
        foreach (var tagValue in tagBatch)
        {
            var singleTagRequest = BuildSingleReadRequest(tagValue.TagAddress, tagValue.ElementCount);
            readRequests.Add(singleTagRequest);

            // **Set tag offset correctly**
            packet.Add((byte)(offsetCounter & 0xFF));
            // Offsets are stored low byte first.
            packet.Add((byte)((offsetCounter >> 8) & 0xFF));

            offsetCounter += singleTagRequest.Length;
        }

        // **Append CIP READ Requests Sequentially**
        foreach (var request in readRequests)
        {
            // Reads are appended in offset order, which ParseBulkReadResponse relies on when it
            // matches responses to tagBatch by index.
            packet.AddRange(request);
        }

        return packet.ToArray();
    }

    /// <summary>
    /// Encodes one Read Data service: service byte, path size in words, the path from
    /// TagPathBuilder, then the element count.
    /// </summary>
    private static byte[] BuildSingleReadRequest(string tagAddress, ushort elementCount)
    {
        var tagPath = TagPathBuilder.BuildTagPath(tagAddress);
        const int wordMultiplier = 2;
        var requestPathSize = tagPath.Length;

        byte requestedService = (byte)Constants.ControlNetService.CIP_ReadData;
        // Path size is counted in 16-bit words; a 12-byte path gives 6.
        var sizeInWords = (byte)(requestPathSize / wordMultiplier);
        var path = new byte[requestPathSize];
        Buffer.BlockCopy(tagPath, 0, path, 0, tagPath.Length);

        // The length is the service and size bytes, the path and 2 count bytes; the 12-byte path
        // gives 2 + 12 + 2 = 16 bytes.
        var response = new byte[2 + sizeInWords * wordMultiplier + 2];
        response[0] = requestedService;
        response[1] = sizeInWords;
        Buffer.BlockCopy(path, 0, response, 2, path.Length);

        // The count goes right after the path, at offset 14 for the 12-byte path.
        var additionalBytesOffset = 2 + wordMultiplier * sizeInWords;

        // add 2 bytes for the element count
        Buffer.BlockCopy(BitConverter.GetBytes(elementCount), 0, response, additionalBytesOffset, 2);

        return response;
    }

    /// <summary>
    /// Only the reply service byte is checked: 0x8A is the request code 0x0A with the CIP reply bit
    /// 0x80 set. General status is checked separately by the caller.
    /// </summary>
    private static bool IsMultipleServiceRequestSupported(byte[] reply)
    {
        // Validate reply service (must be 0x8A)
        if (reply[0] != 0x8A)
            return false;

        return true;
    }

    /// <summary>
    /// Parses GetTestReply with one generated tag per announced response, named Tag0, Tag1 and so
    /// on, each with element count 1.
    /// </summary>
    internal static void Test()
    {
        var reply = GetTestReply();

        var tagValues = new List<CipTagValue>();
        for (var i = 0; i < GetNumberOfReadResponses(reply); i++)
            tagValues.Add(new CipTagValue($"Tag{i}", 1));

        ParseBulkReadResponse(reply, tagValues);
    }

    /// <summary>
    /// Hex byte pairs separated by dashes or spaces are converted one by one into a buffer in the
    /// layout ParseBulkReadResponse expects.
    /// </summary>
    internal static byte[] GetTestReply()
    {
        return "8A-00-00-00-0E-00-1E-00-25-00-2C-00-33-00-3A-00-41-00-48-00-4F-00-56-00-5D-00-64-00-6B-00-72-00-D2-00-CC-00-00-00-C1-00-00-CC-00-00-00-C1-00-FF-CC-00-00-00-C1-00-00-CC-00-00-00-C1-00-00-CC-00-00-00-C1-00-00-CC-00-00-00-C1-00-00-CC-00-00-00-C1-00-00-CC-00-00-00-C1-00-00-CC-00-00-00-C1-00-FF-CC-00-00-00-C1-00-FF-CC-00-00-00-C1-00-FF-CC-00-00-00-C1-00-00-CC-00-00-00-A0-02-CE-0F-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-CC-00-00-00-A0-02-CE-0F-0A-00-00-00-61-72-6D-20-73-61-6D-70-6C-65-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-00"
            .Split(new[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => Convert.ToByte(s, 16)).ToArray();
    }

    /// <summary>
    /// The count sits at bytes 4 and 5, after the service, reserved, general status and extended
    /// status size bytes; shorter buffers are rejected.
    /// </summary>
    private static int GetNumberOfReadResponses(byte[] response)
    {
        if (response.Length < 6)
            throw new InvalidOperationException("Invalid CIP response: Too short");

        var offset = 4; // Skip CIP envelope
        var numTags = BitConverter.ToUInt16(response, offset);
        return numTags;
    }

    /// <summary>
    /// Writes each embedded response into tagValues by position. An unexpected service or a failed
    /// general status throws, and the caller then falls back.
    /// </summary>
    private static void ParseBulkReadResponse(byte[] reply, List<CipTagValue> tagValues)
    {
        if (reply == null || reply.Length < 6)
            throw new InvalidOperationException("Invalid CIP response received.");

        var offset = 0;

        // **1. Read CIP Header**
        var cipService = reply[offset];
        if (cipService != 0x8A) // Multiple Service Reply
            throw new InvalidOperationException($"Unexpected reply service: {cipService:X2}");
        offset += 1;
        offset++; // Skip reserved field
        var generalStatus = reply[offset++];
        // The extended status size is skipped without reading any extended status words, so a size
        // of zero is assumed.
        offset++;

        if (generalStatus != 0)
        {
            AppTracer.WriteLine($"Read: General Status failed: Status={generalStatus:X2}");
            throw new InvalidOperationException($"CIP Read Failed: Status {generalStatus:X2}");
        }

        // **2. Read Total Number of Responses**
        var responseBaseOffset = offset;
        // Response offsets are relative to this count field at byte 4, not to the start of the
        // reply.
        var totalResponses = BitConverter.ToUInt16(reply, offset);
        offset += 2;

        // A count mismatch is only logged. Responses beyond the end of tagValues make the indexing
        // below throw, and TryBulkReads catches that.
        if (totalResponses != tagValues.Count)
            AppTracer.WriteLine(
                $"Warning: Expected {tagValues.Count} responses, but received {totalResponses}."
            );

        // **3. Read Offsets for Each Response**
        var responseOffsets = new ushort[totalResponses];
        for (var i = 0; i < totalResponses; i++)
        {
            responseOffsets[i] = BitConverter.ToUInt16(reply, offset);
            offset += 2;
        }

        // **4. Process Responses**
        for (var i = 0; i < totalResponses; i++)
        {
            // For example, an offset of 10 puts the response at 4 + 10 = 14.
            var responseStart = responseOffsets[i] + responseBaseOffset;
            if (responseStart >= reply.Length)
            {
                AppTracer.WriteLine($"Warning: Response offset {responseStart + 6} is out of range.");
                // An offset past the end marks only that tag as Error, and parsing continues with
                // the next one.
                tagValues[i].Value = new TagValue(TagValueResultType.Error);
                continue;
            }

            // Each response is decoded with the element count of the tag at the same index.
            var tagValue = ExtractSingleTagResponse(reply, responseStart, tagValues[i].ElementCount);

            tagValues[i].Value = tagValue;
        }
    }

    /// <summary>
    /// Decodes one embedded reply starting at offset: reply service, reserved, general status,
    /// extended status size, 2-byte type code, then data. Any exception, including a copy past the
    /// buffer end, becomes an Error value.
    /// </summary>
    private static TagValue ExtractSingleTagResponse(byte[] response, int offset, int elementCount)
    {
        try
        {
            offset += 2;
            var status = response[offset];
            offset++;
            offset++;

            // A non-zero per-service status fails only this tag.
            if (status != 0)
                return new TagValue(TagValueResultType.Error);

            var dataType = BitConverter.ToUInt16(response, offset);
            offset += 2;

            if (dataType == 0x2A0)
            {
                // STRUCT1: 16-bit length + structure name (MAX_STRULEN bytes)
                var structLen = BitConverter.ToInt32(response, offset + 2); // Skip struct length (16 bits)
                // Copies the 2 bytes at offset, the 4-byte length read at offset + 2 and structLen
                // further bytes; with structLen 10 that is 16 bytes taken from offset.
                if (offset + structLen + 2 + 2 + 2 > response.Length)
                    return new TagValue(TagValueResultType.Error);
                var structureArray = new byte[structLen + (2 + 2 + 2)];
                Buffer.BlockCopy(response, offset, structureArray, 0, (structLen + (2 + 2 + 2)));
                return new TagValue((uint)dataType, structureArray);
            }

            if (dataType == 0xDA)
            {
                // STRING TYPE: 2 bytes (Length) + String (82 bytes per character)
                var strLen = BitConverter.ToUInt16(response, offset); // Skip string length (16 bits)
                // Copies the 2-byte length plus strLen characters, so a length of 5 yields 7
                // bytes; this branch ignores elementCount.
                var newArray = new byte[strLen + 2];
                Buffer.BlockCopy(response, offset, newArray, 0, (strLen + 2));
                return new TagValue((uint)dataType, newArray);
            }

            if (dataType == 0xDB)
            {
                // SHORT STRING TYPE: 1 bytes (Length) + String (82 bytes per character)
                var strLen = response[offset]; // Skip string length (8 bits)
                // Copies one length byte plus strLen characters, so a length of 5 yields 6 bytes.
                var newArray = new byte[strLen + 1];
                Buffer.BlockCopy(response, offset, newArray, 0, (strLen + 1));
                return new TagValue((uint)dataType, newArray);
            }

            // Type codes not listed in GetCipDataTypeSize give -1 and are reported as Error.
            if (GetCipDataTypeSize(dataType) < 0)
                return new TagValue(TagValueResultType.Error);

            // For example, a 4-byte type with element count 10 needs 40 bytes after the type code.
            var valueSize = GetCipDataTypeSize(dataType) * elementCount;

            // This throw is caught below and turned into an Error value.
            if (offset + valueSize > response.Length)
                throw new InvalidOperationException("CIP Response is too short for expected data size.");

            var dataArray = new byte[valueSize];
            Buffer.BlockCopy(response, offset, dataArray, 0, valueSize);

            return new TagValue((uint)dataType, dataArray);
        }
        catch (Exception e)
        {
            Trace.WriteLine(e);
            return new TagValue(TagValueResultType.Error);
        }
    }

    /// <summary>
    /// Returns the byte size of one element per CipType; any other code returns -1, which the
    /// caller treats as unsupported.
    /// </summary>
    private static int GetCipDataTypeSize(ushort dataType)
    {
        switch ((CipType)dataType)
        {
            case CipType.BOOL:
                return 1;
            case CipType.SINT:
                return 1;
            case CipType.INT:
                return 2;
            case CipType.DINT:
                return 4;
            case CipType.LINT:
                return 8;
            case CipType.REAL:
                return 4;
            case CipType.LREAL:
                return 8;
            case CipType.DWORD:
                return 4;
            case CipType.LWORD:
                return 8;
            case CipType.STRING: // assume 82 chars are returned
                return 82;
            default:
                return -1;
        }
    }

    /// <summary>
    /// **Splits Large CIP Tag Lists into Valid Batches (at most max allowed bytes)**
    /// </summary>
    private static List<List<CipTagValue>> SplitTagsIntoBatches(CipTagValue[] tagDescriptions, int maxSize)
    {
        // Greedy split that keeps input order: tags are added until the estimate would pass
        // maxSize, then a new batch starts.
        var batches = new List<List<CipTagValue>>();
        var currentBatch = new List<CipTagValue>();
        var currentSize = 8; // Header overhead

        foreach (var tag in tagDescriptions)
        {
            var tagPath = TagPathBuilder.BuildTagPath(tag.TagAddress);
            // With a 20-byte path each tag counts 28. A 480-byte limit then fits 16 tags after the
            // 8-byte header (8 + 16*28 = 456); a 17th would reach 484.
            var packetSize = 2 + tagPath.Length + 6; // Estimate CIP request size, including offset and response space

            if (currentSize + packetSize > maxSize)
            {
                // Batch full, start new batch
                batches.Add(new List<CipTagValue>(currentBatch));
                // A copy was stored above because this list is cleared and reused for the next
                // batch.
                currentBatch.Clear();
                currentSize = 8; // Reset header overhead
            }

            currentBatch.Add(tag);
            currentSize += packetSize;
        }

        // The last batch is added without copying, since the list is not reused.
        if (currentBatch.Count > 0)
            batches.Add(currentBatch);

        return batches;
    }

    /// <summary>
    /// Reads each tag with its own request through SingleTagReaderUtilities.ReadTag and stores
    /// whatever comes back in Value.
    /// </summary>
    private static void ForceSingleReads(CipTagValue[] toArray, Session activeSession)
    {
        foreach (var tagValue in toArray)
        {
            var value = SingleTagReaderUtilities.ReadTag(activeSession, tagValue.TagAddress, tagValue.ElementCount);
            tagValue.Value = value;
        }
    }

    /// <summary>
    /// Sends one Multiple Service Packet per batch of at most 480 estimated bytes, and handles a
    /// failed batch by reading that batch tag by tag.
    /// </summary>
    private static void TryBulkReads(List<CipTagValue> tagValues, Session activeSession, LargeTagsHolder largeTagsHolder)
    {
        var batches = SplitTagsIntoBatches(tagValues.Cast<CipTagValue>().ToArray(), 480);

        foreach (var batch in batches)
        {
            // The flag is checked for each batch because an earlier batch in this loop may have
            // set it.
            if (largeTagsHolder.IsMultipleServiceRequestDenied)
            {
                ForceSingleReads(batch.ToArray(), activeSession);
                continue;
            }

            var requestData = BuildBulkReadRequest(batch);

            // The request goes over the connected session: the address item carries the O2T
            // connection ID and the data item carries the next sequence number.
            var connectedAddressItem = CommonPacketItem.GetConnectedAddressItem(activeSession.SessionContext.ConnectionParameters.O2T_CID);
            var connectedDataItem = CommonPacketItem.GetConnectedDataItem(requestData, activeSession.NextSequenceNumber);

            var response = activeSession.SendUnitData(connectedAddressItem, connectedDataItem);

            var cipPayload = ExtractCipPayload(response);
            // A missing payload or a reply service other than 0x8A sets the denied flag on the
            // holder, so later calls read singly.
            if (cipPayload == null || !IsMultipleServiceRequestSupported(cipPayload))
            {
                largeTagsHolder.IsMultipleServiceRequestDenied = true; // this seems not to be supported
                AppTracer.WriteLine("Multiple Service Packet not supported - now switching to single read");
                AppTracer.WriteLine("Request: " + TagValueConverter.GetBytesAsDebugString(requestData));
                AppTracer.WriteLine("Response: " + TagValueConverter.GetBytesAsDebugString(cipPayload));
                ForceSingleReads(batch.ToArray(), activeSession);
                continue;
            }

            // Check if the response contains a single error for the multiple service request
            // Example valid address 91-03-41-50-2D-32-32-3A-61-78-69-73-5F-32-37-2E-76-65-6C-20  .. A-P-2D-32-32 :  a x i s        2 7  .  v  e  l
            // Example invalid address or missing tag 91-03-0D-2D-32-32-3A-61-78-69-73-5F-32-37-42  .. '      - 2 2 :  a x i s        2 7 E
            if (cipPayload[2] != 0)
            {
                // Byte 2 is the general status of the Multiple Service reply; non-zero means the
                // batch failed as a whole, so it is read again tag by tag.
                AppTracer.WriteLine(
                    $"None-successful response from multiple service request: {TagValueConverter.GetBytesAsDebugString(cipPayload)}");

                ForceSingleReads(batch.ToArray(), activeSession);
                // if no error was received - deactivate multiservice requests

                var errorFound = batch.Any(_ => _.Value == null || _.Value.HasError || _.Value.IsLargeType);
                // If every tag then reads without error and none is large, the failure is put down
                // to multiple service requests themselves. Otherwise batching stays enabled.
                if (!errorFound)
                    largeTagsHolder.IsMultipleServiceRequestDenied = true;

                foreach (var tagValue in batch)
                {
                    // Large values are registered so BulkReadFullTags sends them to single reads
                    // on later calls instead of into a batch.
                    if (tagValue.Value != null && !tagValue.Value.HasError && tagValue.Value.IsLargeType)
                    {
                        largeTagsHolder.RegisterVariable(tagValue.TagAddress);
                        AppTracer.WriteLine("Large tag registered: " + tagValue.TagAddress);
                    }
                }

                continue;
            }

            try
            {
                // Any exception from parsing, such as an unexpected reply service or general
                // status, disables batching and rereads this batch singly.
                ParseBulkReadResponse(cipPayload, batch);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                largeTagsHolder.IsMultipleServiceRequestDenied = true;
                ForceSingleReads(batch.ToArray(), activeSession);
            }
        }
    }

    /// <summary>
    /// Returns the CIP reply inside the encapsulation reply, or null when the data is too short or
    /// cannot be parsed; TryBulkReads treats null like an unsupported service.
    /// </summary>
    private static byte[] ExtractCipPayload(ReplyPacket reply)
    {
        if (reply == null || reply.Data == null || reply.Data.Length < 6)
            return null;

        try
        {
            // **Extract CIP Payload from CPF Response**
            EncapsRRData encapsRRData = new EncapsRRData();
            var offset = 0;
            encapsRRData.Expand(reply.Data, offset, out offset);

            // **Extract CIP Response Body**
            var cipResponse = encapsRRData.CPF.DataItem.Data.Skip(2).ToArray();

            // Connected data starts with a 2-byte sequence count, which the Skip(2) above removes.
            // A different first byte is only logged, and the caller decides what to do.
            if (cipResponse[0] != 0x8A)
                AppTracer.WriteLine("Multiple Service seems not to be supported.");

            return cipResponse;
        }
        catch (Exception ex)
        {
            AppTracer.WriteLine("Error extracting CIP payload: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Stands for a group of the caller's tags that share name part and element count. This is the
    /// tag actually read; Tags holds the members that receive its result.
    /// </summary>
    private class CollectiveCipTagValue : CipTagValue
    {
        public List<CipTagValue> Tags { get; }

        public CollectiveCipTagValue(string tagName, ushort elementCount) : base(tagName, elementCount)
        {
            Tags = new List<CipTagValue>();
        }
    }
}

/// <summary>
/// One requested tag: its full address, the element count to read, an optional bit number split off
/// the address, and the Value a reader fills in.
/// </summary>
public class CipTagValue
{
    public CipTagValue(string fullTagAddress, ushort elementCount)
    {
        TagAddress = fullTagAddress;
        ElementCount = elementCount;

        // GetAddressAndBitAddress splits the address; when it finds no bit part, NamePart is the
        // full address.
        OnlineUtilities.GetAddressAndBitAddress(fullTagAddress, out var address, out var bitPart);
        
        if (bitPart != null)
        {
            NamePart = address;
            BitPart = bitPart;
        }
        else
            NamePart = TagAddress;

        // The element count is part of the key, so the same name read with different counts is
        // never merged into one request.
        NamePartWithElementCount = $"{NamePart}({ElementCount})";
    }

    public string TagAddress { get; }

    public ushort ElementCount { get; }

    /// <summary>
    /// Stays null until a reader assigns it; BulkReadTags treats null as a failed read.
    /// </summary>
    public TagValue Value { get; set; }

    public string NamePart { get; }
    public string NamePartWithElementCount { get; }

    /// <summary>
    /// Null for whole-value tags; when set, BulkReadTags extracts this bit from the value read for
    /// NamePart.
    /// </summary>
    public int? BitPart { get; }
}
