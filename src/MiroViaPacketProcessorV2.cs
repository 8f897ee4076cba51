/*
 * Reads and writes a binary race-data packet format for a YachtRace. ProcessPacket takes the
 * packet ID and version byte, checks the race ID and the live flag, and then hands the packet to a
 * parser chosen by its ID. Each parser reads big-endian fixed-point fields, scales them and passes
 * them to a race method. The Write methods walk the race's wind, yacht, buoy, penalty and boundary
 * data and emit matching packets through a BinaryGenerator, each framed by StartPacket, the
 * fields, EndPacket and WritePacket. SetupYacht decodes a yacht key into class, team and boat
 * number and applies texture-bank data. Advantage-line, state-notification and ranking packets are
 * accepted but produce nothing here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class MiroViaPacketProcessorV2 : PacketProcessor
{
    // version byte of the last received packet
    protected int packetVersion;
	
    /// <summary>
    /// Fills the packet-type IDs that ProcessPacket compares against byte 0 of each packet, and
    /// that the writers put in front of each packet they emit.
    /// </summary>
    public MiroViaPacketProcessorV2()
    {
        Undefined = 0xFF;
        HeartBeat = 0xB0;
        CourseInfo = 0xB1;
        Wind = 0xB2;
        Boat = 0xB3;
        RoundingTime = 0xB4;
        Mark = 0xB5;
        Penalty = 0xB6;
        StateNotification = 0xB7;
        Message = 0xB8;
        CourseBoundary = 0xB9;
        AdvantageLine = 0xBB;
        Audio = 0xBA;
        WindPacket = 0xBE;
    }

    /// <summary>
    /// Returns false only for packets that are too short, that belong to another race or that have
    /// the wrong live flag. Once a packet is dispatched it returns true, whatever the chosen parser
    /// returns.
    /// </summary>
    public override bool ProcessPacket(YachtRace race, byte[] packet, bool processForward, bool bIsLiveData)
    {
        if (packet.Length < 3)
        {
            return false;
        }

        PID = packet[0];
        packetVersion = packet[1];

        // Audio packets skip the race-ID check because their byte 2 holds a channel count rather
        // than the race ID. A 3-byte audio packet therefore still gets through even though
        // CheckRaceID needs 4 bytes.
        if (!CheckRaceID(race, packet, bIsLiveData) && PID != Audio)
            return false;

        if (race.bIsLiveRace != bIsLiveData)
            return false;

        if (PID == CourseInfo)
        {
            ProcessCourseinfoPacket(race, packet, processForward);
        }
        else if (PID == Wind)
        {
            ProcessWindPacket(race, packet, processForward);
        }
        else if (PID == Boat)
        {
            ProcessBoatPacket(race, packet, processForward);
        }
        else if (PID == RoundingTime)
        {
            ProcessRoundingTimePacket(race, packet, processForward);
        }
        else if (PID == Mark)
        {
            ProcessBuoyPacket(race, packet, processForward);
        }
        else if (PID == AdvantageLine)
        {
            ProcessAdvantageLinePacket(race, packet, processForward);
        }
        else if (PID == Penalty)
        {
            ProcessPenaltyPacket(race, packet, processForward);
        }
        else if (PID == StateNotification)
        {
            ProcessStateNotificationsPacket(race, packet, processForward);
        }
        else if (PID == Message)
        {
            ProcessMessagePacket(race, packet, processForward);
        }
        else if (PID == CourseBoundary)
        {
            ProcessCourseBoundaryPacket(race, packet, processForward);
        }
        else if (PID == Audio)
        {
            ProcessAudioPacket(race, packet, processForward);
        } 
        else if (PID == WindPacket)
        {
            ProcessWindPointPacket(race, packet, processForward);
        }
        else if (PID == RankingPacket)
        {
            ProcessRankingPacket(race, packet, processForward);
        }
        else
        {
            // Unknown IDs fall through to PromptedProcessPacket, which here accepts them without
            // doing anything.
            PromptedProcessPacket(race, packet, processForward);
        }
        return true;
    }

    protected override bool PromptedProcessPacket(YachtRace race, byte[] packet, bool processForward)
    {
        return true;
    }

    protected override bool CheckRaceID(YachtRace race, byte[] packet, bool bIsLiveData)
    {
        PID = packet[0];
        if (packet.Length < 4)
        {
            return false;
        }
        RID = GetRaceIDFromPacket(packet);
        return (RID == race.ID);
    }

    /// <summary>
    /// Race ID is the big-endian 16-bit value in bytes 2 and 3, for example 0x01 0x02 gives 258.
    /// </summary>
    public override int GetRaceIDFromPacket(byte[] packet)
    {
        return (packet[2] << 8) + packet[3];
    }

    protected override bool ProcessCourseinfoPacket(YachtRace race, byte[] packet, bool processForward)
    {
        if (packet.Length < 12)
        {
            return false;
        }

        // Bytes 4 to 7 form a big-endian 32-bit timestamp. WriteCourseinfoPackets fills this field
        // with whole seconds since 1970-01-01.
        long timeStamp = (packet[4] << 24) + (packet[5] << 16) + (packet[6] << 8) + packet[7];
        int numLegs = packet[8];
        float courseAngle = (packet[9] << 8) + packet[10];
        byte infoExtra = packet[11];

        race.UpdateRaceInformation(timeStamp, courseAngle, numLegs, infoExtra);
        return true;
    }

    protected override bool ProcessWindPacket(YachtRace race, byte[] packet, bool processForward)
    {
        if (packet.Length < 15)
        {
            return false;
        }
        // Chron is a 24-bit value from bytes 4 to 6. Speed is scaled by 1/1000 and the angles by
        // 1/100, so 0x03 0xE8 in bytes 7 and 8 gives a wind speed of 1.0.
        int chron = ((packet[4] << 16) + (packet[5] << 8) + packet[6]);
        float windSpeed = ((packet[7] << 8) + packet[8])/1000f;
        float windDirection = ((packet[9] << 8) + packet[10])/100f;
        float upWindLeftLane = ((packet[11] << 8) + packet[12])/100f;
        float downWindLeftLane = ((packet[13] << 8) + packet[14])/100f;
		
        race.AddWindData(windSpeed, windDirection, chron, upWindLeftLane, downWindLeftLane);

        return true;
    }

    protected override bool ProcessBoatPacket(YachtRace race, byte[] packet, bool processForward)
    {
        if (packet.Length < 28)
        {
            return false;
        }
        // The count of optional data blocks comes from byte 1, the version byte. A value above 1
        // adds speed and distance in bytes 28 to 32, so at least 33 bytes are needed; a value
        // above 2 adds a second height in bytes 33 and 34, so at least 35 are needed.
        int numDataPnt = packet[1];
        if ((numDataPnt > 1 && packet.Length < 33) || (numDataPnt > 2 && packet.Length < 35))
        {
            return false;
        }
        int key = (packet[4] << 8) + packet[5];

        // Chron is sent in hundredths, so a 32-bit value of 12345 gives 123.45.
        float chron = ((packet[6]  << 24) + (packet[7]  << 16) + (packet[8]  << 8) + packet[9])/100f;
        
        byte[] flatbytes = new byte[4];
        Array.Copy(packet, 10, flatbytes, 0, 4);
        float flatx = BitPosition(flatbytes);
        Array.Copy(packet, 14, flatbytes, 0, 4);
        float flaty = BitPosition(flatbytes);

        // Height is an unsigned 16-bit value shifted by two15 and scaled by 1/1000, which is the
        // inverse of how WriteBoatPackets encodes positionZ.
        float flatz = ((packet[18] << 8) + packet[19] - two15) / 1000f;
        float theta = ((packet[20] << 8) + packet[21]) / 100f;

        // Heel and pitch are sent as (angle + 180) * 100, so 18000 decodes to 0 degrees.
        float heelAng = ((packet[22] << 8) + packet[23]) / 100f - 180f;
        float pitch = ((packet[24] << 8) + packet[25]) / 100f - 180f;
       
        byte sails = packet[26];
        byte status = packet[27];

        float speed = 0;
        float distToLeader = 0;
        if (numDataPnt > 1)
        {
            speed = ((packet[28] << 8) + packet[29]) / 100f;
            distToLeader = ((packet[30] << 16) + (packet[31] << 8) + packet[32]) / 1000f;
        }

        // A third data block replaces the height read from bytes 18 and 19.
        if (numDataPnt > 2)
            flatz = ((packet[33] << 8) + packet[34] - two15) / 1000f;

        race.AddBoatData(PID, key, chron, flatx, flaty, flatz, theta, heelAng, pitch, sails, status, processForward, false, speed, distToLeader, 0f);

        return true;
    }

    protected override bool ProcessRoundingTimePacket(YachtRace race, byte[] packet, bool processForward)
    {
        if (packet.Length < 11)
        {
            return false;
        }
        int key = (packet[4] << 8) + packet[5];
        int markN = packet[6];
        // Chron is read as a 32-bit value in hundredths, matching how WriteRoundingTimePackets
        // multiplies mark times by 100.
        float t = ((packet[7] << 24) + (packet[8] << 16) + (packet[9] << 8) + packet[10])/100f; // chron is used for rankings

        race.AddMarkRoundTime(key, markN, t);
        return true;
    }

    protected override bool ProcessBuoyPacket(YachtRace race, byte[] packet, bool processForward)
    {
        if (packet.Length < 25)
        {
            return false;
        }
        int numDataPnt = packet[1];
        int ID = (packet[4] << 8) + packet[5];

        int state = (packet[6] << 8) + packet[7];
        byte model = packet[8];

        // Buoy chron starts at byte 9 because the 16-bit state and the model byte come first. The
        // x and y fields follow at bytes 13 and 17.
        float chron = ((packet[9] << 24) + (packet[10] << 16) + (packet[11] << 8) + packet[12])/100f;

        byte[] flatbytes = new byte[4];
        Array.Copy(packet, 13, flatbytes, 0, 4);
        float flatx = BitPosition(flatbytes);
        Array.Copy(packet, 17, flatbytes, 0, 4);
        float flaty = BitPosition(flatbytes);

        float theta = ((packet[21] << 8) + packet[22])/100f;

        int firstLegN = packet[23];
        int lastLegN = packet[24];
        race.AddBuoyData(ID, state, model, flatx, flaty, chron, theta, firstLegN, lastLegN);

        return true;
    }

    /// <summary>
    /// Byte 2 is the channel count. Each following byte names the boat for channel j, so 3 channels
    /// need at least 6 bytes.
    /// </summary>
    protected bool ProcessAudioPacket(YachtRace race, byte[] packet, bool processForward)
    {
        int PID = packet[0];
        int version = packet[1];
        int noChannels = packet[2];
		
		Debug.Log("Got Audio Packet");
        Debug.Log("packet: ");
        Debug.Log("VID: " + version);
        Debug.Log("noChannels: " + noChannels);
		
        if (noChannels == 0)
            return true;

        if (packet.Length < 3 + noChannels)
        {
            Debug.Log("Audio packet too short for " + noChannels + " channels");
            return false;
        }

        for (int j = 0; j < noChannels; j++)
        {
            // A failed channel assignment is only logged, and the remaining channels are still
            // processed.
            if (!AssignBoatAudioChannel(race, j, packet[3 + j], false))
            {
                Debug.Log("Could not Process Audio Packet: " + packet[3 + j] + " on Boat " + j + " on version: " + version);
            }
        }
        return true;
    }

    protected bool AssignBoatAudioChannel(YachtRace race, int thisChannel, int thisBoat, bool bUpdate)
    {
        Debug.Log("thisBoat: " + thisBoat + " thisChannel: " + thisChannel);
        race.AddAudioStream(thisBoat, thisChannel, bUpdate);

        return true;
    }

    protected override bool ProcessAdvantageLinePacket(YachtRace race, byte[] packet, bool processForward)
    {
        return true;
    }

    protected override bool ProcessPenaltyPacket(YachtRace race, byte[] packet, bool processForward)
    {
        if (packet.Length < 16)
        {
            return false;
        }
        int key = (packet[4] << 8) + packet[5];
        // The penalty time is a 24-bit value in tenths and the distance a 24-bit value in
        // thousandths. WritePenaltyPackets writes both with the same scales.
        float time = ((packet[6] << 16) + (packet[7] << 8) + packet[8]) / 10f;
        int number = packet[9];
        int type = packet[10];
        float dist = ((packet[11] << 16) + (packet[12] << 8) + packet[13]) / 1000f;
        float angle = ((packet[14] << 8) + packet[15]) / 100f;
        race.AddPenaltyData(key, time, type, number, dist, angle);

        return true;
    }

    protected virtual void ProcessRankingPacket(YachtRace race, byte[] packet, bool processForward)
    {
        return;
    }
    protected override bool ProcessStateNotificationsPacket(YachtRace race, byte[] packet, bool processForward)
    {
        return true;
    }

    /// <summary>
    /// There is no length check here. Bytes 4 and 5 give the sender and the text length, the ASCII
    /// text starts at byte 6, and any exception raised by a short packet is logged and swallowed.
    /// </summary>
    protected override bool ProcessMessagePacket(YachtRace race, byte[] packet, bool processForward)
    {
        try
        {
            int sender = packet[4];
            int textLength = packet[5];
            string messageString = System.Text.Encoding.ASCII.GetString(packet, 6, textLength);
            Debug.Log("Message: " + messageString + textLength + sender);
        }
        catch (Exception ex)
        {
            Debug.Log("Error processing message" + ex);
        }
        return true;
    }

    protected override bool ProcessCourseBoundaryPacket(YachtRace race, byte[] packet, bool processForward)
    {
        if (packet.Length < 9)
        {
            return false;
        }
        float time = ((packet[4] << 24) + (packet[5] << 16) + (packet[6] << 8) + packet[7])/100f;
        byte nPoints = packet[8];
        // Each boundary point takes 8 bytes, x and then y, so 3 points need 9 + 24 = 33 bytes.
        if (packet.Length < 9 + nPoints * 8)
        {
            return false;
        }
        int bitOffset = 0;
        float x;
        float y;
        Vector3[] points = new Vector3[nPoints];
        byte[] flatbytes = new byte[4];
        for (int pointN = 0; pointN < nPoints; pointN++)
        {
            bitOffset = pointN * 8;
            Array.Copy(packet, 9 + bitOffset, flatbytes, 0, 4);
            x = BitPosition(flatbytes);
            Array.Copy(packet, 13 + bitOffset, flatbytes, 0, 4);
            y = BitPosition(flatbytes);
            // The second coordinate goes into z with y set to 0, and WriteCourseBoundaryPackets
            // reads point.z back into the same field.
            points[pointN] = new Vector3(x, 0, y);
        }
        race.UpdateCourseBoundary(time, points);

        return true;
    }
    
    /// <summary>
    /// Required for the Yacht loading on the client to get the correct values
    /// </summary>
    /// <param name="yc">Yacht Controller</param>
    /// <param name="key">YachtID (int)</param>
    public override void SetupYacht(YachtController yc, int key)
    {
        // The key is split into bit fields: bit 15 and up is the class, bits 6 to 14 are the team
        // and bits 0 to 5 are the boat number. For example 33091 (32768 + 5*64 + 3) gives class 1,
        // team 5, boat 3.
        int boatClass = 0;
        int boatNum = 1;
        boatClass = key >> 15;
        yc.team = (key >> 6) & (511);
        boatNum = key & (63);


        yc.setBoatNum(boatClass);
        if (StateController.forceLVFleetRacing)
        {
            yc.boatNum = boatNum - 1;
        }

        // The texture bank is looked up by name first and by tag second. If neither lookup finds
        // it, GetComponent throws, the exception is logged below and setup stops.
        GameObject textureBank = GameObject.Find(StateController.textureBankTag);
        if (!textureBank)
        {
            textureBank = GameObject.FindWithTag(StateController.textureBankTag);
        }
        TextureController tc;

        try
        {
            tc = textureBank.GetComponent<TextureController>();
        }
        catch (Exception e)
        {
            Debug.Log("TextureController Fail:");
            Debug.Log(e + " " + StateController.textureBankTag);
            return;
        }

        // Team numbers start at 1 and are clamped into the entry range, so team 0 uses entry 0 and
        // teams beyond the table use the last entry.
        int clampedTeamNum = Mathf.Clamp(yc.team - 1, 0, tc.yachtEntries.Length - 1);
        // An empty or "NONE" team name makes the else branch label the boat generically, for
        // example "Boat 5", and skip the team texture and sticker broadcasts.
        if (tc.yachtEntries[clampedTeamNum].teamName != string.Empty && tc.yachtEntries[clampedTeamNum].teamName != "NONE")
        {
            yc.teamName = tc.yachtEntries[clampedTeamNum].teamName;
            yc.teamLabel = tc.yachtEntries[clampedTeamNum].teamLabel;
            yc.legendHover = tc.yachtEntries[clampedTeamNum].legendHover;
            yc.Flag = tc.yachtEntries[clampedTeamNum].flag;

            yc.BroadcastMessage("setYachtTexture", tc.yachtEntries[clampedTeamNum].boatTexture, SendMessageOptions.DontRequireReceiver);
            if (tc.eventBowSticker)
            {
                yc.BroadcastMessage("setBoatSticker", tc.eventBowSticker, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            yc.Flag = tc.yachtEntries[clampedTeamNum].flag;
            yc.name = "Boat" + yc.team;
            yc.teamName = "Boat " + yc.team;
            yc.teamLabel = "Boat " + yc.team;
            yc.legendHover = "Boat " + yc.team;
        }

        // Account for raceboard
        if (tc.colorBoard)
        {
            // Determine x & y coordinates
            float noColorsPerRow = Mathf.Min(32, tc.yachtEntries.Length);
            // Colours are picked from a grid of at most 32 per row. With 40 entries the grid has 2
            // rows, and team index 35 gives boardCol 3/32 and boardRow floor(35/32)+1 = 2, divided
            // by 2, so 1.0, which samples the top edge of the texture.
            float rows = Mathf.Floor(tc.yachtEntries.Length / noColorsPerRow) + 1;
            float noRows = Mathf.RoundToInt(Mathf.Max(rows, 2));
            
            float boardCol = Mathf.Repeat(clampedTeamNum, noColorsPerRow) / noColorsPerRow;
            float rowIndex = Mathf.Floor(clampedTeamNum / noColorsPerRow) + 1;
            float boardRow = rowIndex / noRows;

            yc.colour = tc.colorBoard.GetPixel(
                Mathf.RoundToInt(boardCol * tc.colorBoard.width),
                Mathf.RoundToInt(boardRow * tc.colorBoard.height)
                );
        }
        else
        {
            yc.colour = tc.yachtEntries[clampedTeamNum].colour;        
        }

        // check if import running
        if (PatchImport.Instance != null)
        {
            PatchImport.Instance.addYachtCall(yc, yc.team);
        }

        yc.BroadcastMessage("setYachtTexture", tc.getSailTexture(boatNum, yc.team), SendMessageOptions.DontRequireReceiver);
        yc.BroadcastMessage("setCrewForTeam", tc.getCrewTexture(yc.team), SendMessageOptions.DontRequireReceiver);
    }

    protected override void WriteCourseinfoPackets(BinaryGenerator bg, YachtRace race)
    {
        UInt16 raceID = (UInt16)race.ID;
        // The start time is written as whole seconds since 1970-01-01, with the fraction dropped
        // by Math.Floor.
        double raceStart = Math.Floor(race.RaceTimeLink.raceStartDateAndTime.Subtract((new DateTime(1970, 1, 1))).TotalMilliseconds/1000);
        UInt32 raceTimestamp = (UInt32)raceStart;
        UInt16 courseAngle = (UInt16)race.courseAngle;
        byte numLegs = (byte)race.numLegs();
        byte raceStatus = (byte)race.raceStatus;

        List<byte> Bytes = new List<byte>();
        bg.StartPacket(Bytes);
        bg.AddByte(Bytes, (byte)CourseInfo);
        bg.AddByte(Bytes, 1);
        bg.AddBytes(Bytes, raceID);
        bg.AddBytes(Bytes, raceTimestamp);
        bg.AddByte(Bytes, numLegs);
        bg.AddBytes(Bytes, courseAngle);
        bg.AddByte(Bytes, raceStatus);
        bg.EndPacket(Bytes);
        bg.WritePacket(Bytes);
    }

    protected override void WriteWindPackets(BinaryGenerator bg, YachtRace race)
    {
        if (!race.WindMgr)
        {
            return;
        }
        UInt16 raceID = (UInt16)race.ID;

        foreach (WindData wind in race.WindMgr.Winds)
        {
            List<byte> Bytes = new List<byte>();
            UInt32 chron = (UInt32)wind.chron;
            UInt16 speed = (UInt16)(wind.speed * 1000);
            UInt16 theta = (UInt16)(wind.theta * 100);
            UInt16 uwLLAngle = (UInt16)(wind.uwLLAngle * 100);
            UInt16 dwLLAngle = (UInt16)(wind.dwLLAngle * 100);

            bg.StartPacket(Bytes);
            bg.AddByte(Bytes, (byte)Wind);
            bg.AddByte(Bytes, 1);
            bg.AddBytes(Bytes, raceID);

            // BitConverter follows machine byte order, so the bytes are reversed to put the most
            // significant byte first. Passing 1, 3 then drops that byte, which leaves the 24-bit
            // chron that ProcessWindPacket reads. Any chron of 2^24 or more loses its high bits.
            byte[] chronBytes = BitConverter.GetBytes(chron);
            Array.Reverse(chronBytes);

            bg.AddBytes(Bytes, chronBytes, 1, 3);
            bg.AddBytes(Bytes, speed);
            bg.AddBytes(Bytes, theta);
            bg.AddBytes(Bytes, uwLLAngle);
            bg.AddBytes(Bytes, dwLLAngle);
            bg.EndPacket(Bytes);
            bg.WritePacket(Bytes);
        }
    }

    protected override void WriteBoatPackets(BinaryGenerator bg, YachtRace race)
    {
        UInt16 raceID = (UInt16)race.ID;
		
        foreach (YachtWrapper yach in race.Yachts)
        {
            UInt16 boatID = (UInt16)yach.contr.ID;

            foreach (PosRotTime posRotTime in yach.contr.Positions)
            {
                // With Reduce set, only positions whose chron is a multiple of 2 are kept, or
                // whose remainder lies within writeoutTimeMargin of 2. For example chron 11.5
                // leaves remainder 1.5 and is kept only if the margin is at least 0.5.
                if (Reduce && !(Mathf.Approximately(posRotTime.chron % 2f, 0f) || Mathf.Abs(posRotTime.chron % 2f - 2f) <= StartupConfig.Instance.writeoutTimeMargin))
                {
                    continue;
                }
                // Only positions later than 305 seconds before the race start and flagged as
                // dataPnt are written.
                if (posRotTime.chron > race.RaceTimeLink.raceStartTime - 305f)
                {
                    if (!posRotTime.dataPnt)
                        continue;
							
                    List<byte> Bytes = new List<byte>();
                    UInt32 chron = (UInt32)(posRotTime.chron * 100);
                    // Plane coordinates are written in thousandths and shifted by two31 so that
                    // negative values fit in an unsigned 32-bit field.
                    UInt32 xpos = (UInt32)(Math.Round(posRotTime.positionX * 1000.0) + two31);
                    UInt32 ypos = (UInt32)(Math.Round(posRotTime.positionY * 1000.0) + two31);
                    UInt16 zpos = (UInt16)(posRotTime.positionZ * 1000f + two15);
                    UInt16 theta = (UInt16)(posRotTime.theta * 100);
                    UInt16 heelAng = (UInt16)((posRotTime.heelAng + 180) * 100);
                    UInt16 pitchAng = (UInt16)((posRotTime.pitch + 180) * 100);
                    byte sails = posRotTime.sails;
                    byte status = posRotTime.status;
                    UInt16 speed = (UInt16)(posRotTime.speed * 100);
                    UInt32 dist = (UInt32)(posRotTime.distToLeader*1000);
                    byte[] distb = BitConverter.GetBytes(dist);
                    Array.Reverse(distb);
                    bg.StartPacket(Bytes);
                    bg.AddByte(Bytes, (byte)Boat);
                    // Version 2 puts a data-block count of 2 in byte 1, so ProcessBoatPacket reads
                    // the speed and the 3-byte distance that follow.
                    bg.AddByte(Bytes, 2);
                    bg.AddBytes(Bytes, raceID);
                    bg.AddBytes(Bytes, boatID);
                    bg.AddBytes(Bytes, chron);
                    bg.AddBytes(Bytes, xpos);
                    bg.AddBytes(Bytes, ypos);
                    bg.AddBytes(Bytes, zpos);
                    bg.AddBytes(Bytes, theta);
                    bg.AddBytes(Bytes, heelAng);
                    bg.AddBytes(Bytes, pitchAng);
                    bg.AddByte(Bytes, sails);
                    bg.AddByte(Bytes, status);
                    bg.AddBytes(Bytes, speed);
                    bg.AddBytes(Bytes, distb, 1, 3);
                    bg.EndPacket(Bytes);
                    bg.WritePacket(Bytes);
                }
            }
        }
    }

    protected override void WriteRoundingTimePackets(BinaryGenerator bg, YachtRace race)
    {
        UInt16 raceID = (UInt16)race.ID;
        foreach (YachtWrapper yach in race.Yachts)
        {
            UInt16 boatID = (UInt16)yach.contr.ID;
            float[] boatTimes = yach.contr.getMarkTimes();

            for (int i = 0; i < boatTimes.Length; i++)
            {
                // Mark times equal to 100000 are left out, and the loop index becomes the mark
                // number.
                if (boatTimes[i] == 100000)
                    continue;

                List<byte> Bytes = new List<byte>();
                byte markN = (byte)i;
                UInt32 markt = (UInt32)(boatTimes[i] * 100);

                bg.StartPacket(Bytes);
                bg.AddByte(Bytes, (byte)RoundingTime);
                bg.AddByte(Bytes, 1);
                bg.AddBytes(Bytes, raceID);
                bg.AddBytes(Bytes, boatID);
                bg.AddByte(Bytes, markN);
                bg.AddBytes(Bytes, markt);
                bg.EndPacket(Bytes);
                bg.WritePacket(Bytes);
            }
        }
    }

    protected override void WriteBuoyPackets(BinaryGenerator bg, YachtRace race)
    {
        UInt16 raceID = (UInt16)race.ID;
        byte version = 1;

        foreach (BuoyWrapper buoy in race.Buoys)
        {
            UInt16 buoyID = (UInt16)buoy.contr.ID;
            byte model = (byte)buoy.contr.model;
            int firstLegVisible = buoy.contr.firstLegVisible;
            int lastLegVisible = buoy.contr.lastLegVisible;

            foreach (BuoyPosRotTime posRotTime in buoy.contr.Positions)
            {
                // A buoy position is skipped only when all three tests hold. The first test casts
                // chron to int, so 3.4 counts as 3 and fails the multiple-of-2 test, while 3.4 % 2
                // = 1.4 sits 0.6 from 2.
                if (Reduce && !Mathf.Approximately((int)posRotTime.chron % 2f, 0f) 
                    && Mathf.Abs(posRotTime.chron % 2f - 2f) > StartupConfig.Instance.writeoutTimeMargin 
                    && ((posRotTime.state & 1) != 0))
                {
                    // Skipping static buoy positions between heartbeats
                    continue;
                }
                List<byte> Bytes = new List<byte>();
                UInt16 state = (UInt16)posRotTime.state;
                UInt32 chron = (UInt32)(posRotTime.chron * 100);
                UInt32 xpos = (UInt32)(Math.Round(posRotTime.positionX * 1000.0) + two31);
                UInt32 ypos = (UInt32)(Math.Round(posRotTime.positionY * 1000.0) + two31);
                // A negative theta is written as 0 because the field is unsigned.
                UInt16 theta = (posRotTime.theta >= 0) ? (UInt16)(posRotTime.theta * 100) : (UInt16) 0u;

                bg.StartPacket(Bytes);
                bg.AddByte(Bytes, (byte)Mark);
                bg.AddByte(Bytes, 1);
                bg.AddBytes(Bytes, raceID);
                bg.AddBytes(Bytes, buoyID);
                bg.AddBytes(Bytes, state);
                bg.AddByte(Bytes, model);
                bg.AddBytes(Bytes, chron);
                bg.AddBytes(Bytes, xpos);
                bg.AddBytes(Bytes, ypos);
                bg.AddBytes(Bytes, theta);
                bg.AddByte(Bytes, (byte)firstLegVisible);
                bg.AddByte(Bytes, (byte)lastLegVisible);
                bg.EndPacket(Bytes);
                bg.WritePacket(Bytes);
            }
        }
    }

    protected override void WriteAdvantageLinePackets(BinaryGenerator bg, YachtRace race)
    {
        return;
    }

    protected override void WritePenaltyPackets(BinaryGenerator bg, YachtRace race)
    {
        UInt16 raceID = (UInt16)race.ID;
        foreach (YachtWrapper yacht in race.Yachts)
        {
            UInt16 boatID = (UInt16)yacht.contr.ID;
            foreach (Penalty penalty in yacht.contr.penalties.PenList)
            {
                List<byte> Bytes = new List<byte>();
                // Time and distance are reversed into big-endian order and written as their low
                // three bytes, matching the 24-bit fields ProcessPenaltyPacket reads.
                UInt32 timePenalty = (UInt32)(penalty.timePen * 10);
                byte penaltyNo = (byte)penalty.number;
                byte penaltyType = (byte)penalty.type;
                UInt32 dist = (UInt32)(penalty.distance * 1000f);
                UInt16 angle = (UInt16)(penalty.angle * 100);

                byte[] timePenaltyBytes = BitConverter.GetBytes(timePenalty);
                Array.Reverse(timePenaltyBytes);
                byte[] distBytes = BitConverter.GetBytes(dist);
                Array.Reverse(distBytes);

                bg.StartPacket(Bytes);
                bg.AddByte(Bytes, (byte)Penalty);
                bg.AddByte(Bytes, 1);
                bg.AddBytes(Bytes, raceID);
                bg.AddBytes(Bytes, boatID);
                bg.AddBytes(Bytes, timePenaltyBytes, 1, 3);
                bg.AddByte(Bytes, penaltyNo);
                bg.AddByte(Bytes, penaltyType);
                bg.AddBytes(Bytes, distBytes, 1, 3);
                bg.AddBytes(Bytes, angle);
                bg.EndPacket(Bytes);
                bg.WritePacket(Bytes);
            }
        }
    }

    protected override void WriteStateNotificationsPackets(BinaryGenerator bg, YachtRace race)
    {
        return;
    }

    protected override void WriteCourseBoundaryPackets(BinaryGenerator bg, YachtRace race)
    {
        if (!race.Boundary)
        {
            return;
        }
        UInt16 raceID = (UInt16)race.ID;
		
        foreach (BoundaryDefinition change in race.Boundary.history)
        {
            List<byte> Bytes = new List<byte>();
            UInt32 chron = (UInt32)(change.Time * 100);
            // The point count is one byte, so a boundary with more than 255 points has its count
            // wrap when cast.
            byte nPoints = (byte)change.Points.Length;
            bg.StartPacket(Bytes);
            bg.AddByte(Bytes, (byte)CourseBoundary);
            bg.AddByte(Bytes, 1);
            bg.AddBytes(Bytes, raceID);
            bg.AddBytes(Bytes, chron);
            bg.AddByte(Bytes, nPoints);
            foreach (Vector3 point in change.Points)
            {
                UInt32 xpos = (UInt32)(Math.Round(point.x * 1000.0) + two31);
                UInt32 ypos = (UInt32)(Math.Round(point.z * 1000.0) + two31);
                bg.AddBytes(Bytes, xpos);
                bg.AddBytes(Bytes, ypos);
            }
            bg.EndPacket(Bytes);
            bg.WritePacket(Bytes);
        }
    }
	
	/// <summary>
	/// Formats a value as uppercase hex with a 0x prefix, for example 255 gives "0xFF". It is used
	/// for the short-packet dump below.
	/// </summary>
	public static string d2h(int dec) {
		string hexStr = "0x";
		return hexStr + dec.ToString("X");
	}
	
	protected override void ProcessWindPointPacket(YachtRace race, byte[] packet, bool processForward)
    {
        if (packet.Length < 22)
        {
            string debugString = string.Empty;
            for (int i = 0; i < packet.Length; i++)
            {
                debugString += d2h(packet[i]) + " ";
            }
            Debug.Log("WindPointPacket too short: " + debugString);
            return;
        }

        int version = packet[1];
        int raceID = (packet[2] << 8) + packet[3];
        int stationID = packet[4];

        int lane = packet[5];

        float chron = ((packet[6] << 24) + (packet[7] << 16) + (packet[8] << 8) + packet[9]) / 100f;

        byte[] flatbytes = new byte[10];
        Array.Copy(packet, 10, flatbytes, 0, 4);
        // Latitude and longitude are each divided by 10000 after BitPosition.
        double latitude = BitPosition(flatbytes) / 10000;
        Array.Copy(packet, 14, flatbytes, 0, 4);
        double longitude = BitPosition(flatbytes) / 10000;
        float windDirection = ((packet[18] << 8) + packet[19]) / 100f;
        float windSpeed_kts = ((packet[20] << 8) + packet[21]) / 100f;

        // In version 2 packets the direction field carries one more decimal place, so it is
        // divided by 10 again.
        if (version == 2) windDirection /= 10;

        float flatx = 0f;
        float flaty = 0f; 
        double easting = 0f;
        double northing = 0f;
        int UTMX = 0;
        int UTMY = 0;
        // The latitude and longitude are converted to UTM easting and northing, then shifted by
        // the texture controller's offsets into the race's flat coordinates.
        UTMConverter.latlon2utm(latitude, longitude, 361, ref UTMX, ref UTMY, out easting, out northing);
        flatx = (float)(easting - race.texContr.offsetX);
        flaty = (float)(northing - race.texContr.offsetY);

        race.AddWindPointData(stationID, lane, chron, flatx, flaty, windSpeed_kts, windDirection);
    }
}
