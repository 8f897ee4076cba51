using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

internal class MiroViaPacketProcessor : PacketProcessor {
    protected int BoatV2 = 179;

    protected int MarkV2 = 181;
    protected int AudioPacket = 186;

    /// <summary>
    /// Initializes a new instance of the <see cref="MiroViaPacketProcessor" /> class,
    /// with packet type numbers defined.
    /// </summary>
    public MiroViaPacketProcessor() {
        Undefined = (byte) PacketType.UNDEFINED;

        HeartBeat = (byte) PacketType.miroviaHEARTBEAT;
        CourseInfo = (byte) PacketType.miroviaCOURSEINFO;
        Wind = (byte) PacketType.miroviaWIND;
        Boat = (byte) PacketType.miroviaBOAT;
        RoundingTime = (byte) PacketType.miroviaROUNDINGTIME;
        Mark = (byte) PacketType.miroviaMARK;
        MarkV2 = (byte) PacketType.miroviaMARKV2;
        Penalty = (byte) PacketType.miroviaPENALTY;
        StateNotification = (byte) PacketType.miroviaSTATENOTIFICATION;
        Message = (byte) PacketType.miroviaMESSAGE;
        CourseBoundary = (byte) PacketType.miroviaCOURSEBOUNDARY;
        AdvantageLine = (byte) PacketType.miroviaADVANTAGELINE;
        AudioPacket = 186;
    }

    /// <summary>
    /// Process each packet, after knowing that parsing of ports has been successful
    /// and that the race to which the given packet belongs has been identified.
    /// </summary>
    protected override bool PromptedProcessPacket(YachtRace race, byte[] packet, bool processForward) {
        PID = packet[0];
        // Only the V2 boat, V2 mark and audio types are dispatched here. Any other type falls
        // through and reports success without being decoded.
        if (PID  == BoatV2) {
            return ProcessBoatPacketV2(race, packet, processForward);
        }
        else if(PID == MarkV2) {
            return ProcessBuoyPacketV2(race, packet, processForward);
        }
        else if (PID == AudioPacket) {
            return ProcessAudioPacket(race, packet, processForward);
        }
        return true;
    }

    /// <summary>
    /// Checks the race ID.
    /// </summary>
    /// <returns><c>true</c>, if race ID was checked, <c>false</c> otherwise.</returns>
    /// <param name="race">Race.</param>
    /// <param name="packet">Packet.</param>
    protected override bool CheckRaceID(YachtRace race, byte[] packet, bool bIsLiveData) {
        PID = packet[0];
        RID = GetRaceIDFromPacket(packet);
        return (RID == race.ID);
    }

    /// <summary>
    /// Extracts RID from packet.
    /// </summary>
    public override int GetRaceIDFromPacket(byte[] packet) {
        PID = packet[0];
        int RID;
        // Both ID fields hold packet-type numbers. MarkV2 is replaced in the constructor, but
        // BoatV2 keeps its field default of 179.
        if (PID == MarkV2 || PID == BoatV2) {
            // Boat V2 and Mark V2 packets carry a version byte at index 1, which moves the race ID
            // one byte later than in every other packet type.
            RID = (packet[2] << 8) | packet[3];
        }
        else {
            RID = (packet[1] << 8) | packet[2];
        }

        return RID;
    }

    //***************************************************************************
    //* process each packet type

    /// <summary>
    /// Processes the course info packet.
    /// </summary>
    /// <param name="race">race managed by this PacketProcessor</param>
    /// <param name="packet">packet containing data</param>
    /// <param name="processForward">If set to <c>true</c> process forwards for reliability</param>
    protected override bool ProcessCourseinfoPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 11) {
            return false;
        }

        // unsigned 32 int second count
        long startTimeSeconds = (packet[3] << 24) | (packet[4] << 16) | (packet[5] << 8) | packet[6];
        int numRacers = packet[7];

        // The raw 16-bit value is passed on unscaled. A value of 270 means a course angle of 90
        // degrees.
        float courseAngle = (packet[8] << 8) | packet[9]; // in degrees + 180
        byte raceStatus = packet[10];

        race.UpdateRaceInformation(startTimeSeconds, courseAngle, numRacers, raceStatus);
        return true;
    }

    /// <summary>
    /// Processes the wind packet.
    /// </summary>
    /// <param name="race">race managed by this PacketProcessor</param>
    /// <param name="packet">packet containing data</param>
    /// <param name="processForward">If set to <c>true</c> process forwards for reliability</param>
    protected override bool ProcessWindPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 14) {
            return false;
        }

        // unsigned 24 bit int ms since start up
        int ms = (packet[3] << 16) | (packet[4] << 8) | packet[5];
        // unsigned 16-bit int meters per second (0 - 65.536)
        float speed = (float) ((packet[6] << 8) | packet[7]) / 1000;
        // unsigned 16-bit int degrees (0 - 360)
        float theta = (float) ((packet[8] << 8) | packet[9]) / 100;
        // unsigned 16-bit int degrees (0 - 360)
        float uwLLAngle = (float) ((packet[10] << 8) | packet[11]) / 100;
        // unsigned 16-bit int degrees (0 - 360)
        float dwLLAngle = (float) ((packet[12] << 8) | packet[13]) / 100;

        race.AddWindData(speed, theta, ms, uwLLAngle, dwLLAngle);
        return true;
    }

    /// <summary>
    /// Processes the boat packet.
    /// </summary>
    /// <param name="race">race managed by this PacketProcessor</param>
    /// <param name="packet">packet containing data</param>
    /// <param name="processForward">If set to <c>true</c> process forwards for reliability</param>
    protected override bool ProcessBoatPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 27) {
            return false;
        }

        // unsigned 16-bit int  (0 - 65535) identifies player controlling boat 
        int pid = (packet[3] << 8) | packet[4];
        // unsigned 32-bit int  (0 - 4,294,967,295) ms since start up
        float chron = (float) ((packet[5] << 24) | (packet[6] << 16) | (packet[7] << 8) | packet[8]) / 100;
        // unsigned 32-bit int  (0 - 2147483.647, in km) (divide by 1000, subtract offset of 2147483648)
        byte[] ba = new byte[4];
        Array.Copy(packet, 9, ba, 0, 4);
        // BitConverter reads in machine byte order, so the big-endian bytes are reversed before
        // conversion. This assumes a little-endian host.
        Array.Reverse(ba);
        // Positions travel as unsigned 32-bit big-endian values offset by 2^31 and scaled by 1000.
        // A wire value of 2147484648 decodes to (2147484648 - 2147483648) / 1000 = 1.0, and
        // 2147482648 decodes to -1.0.
        float positionX = (float) (BitConverter.ToUInt32(ba, 0) - two31) / 1000;
        Array.Copy(packet, 13, ba, 0, 4);
        Array.Reverse(ba);
        float positionY = (float) (BitConverter.ToUInt32(ba, 0) - two31) / 1000;
        // unsigned 16-bit int  (0 - 65.535 meters per second, offset by 15) (subtract offset of 15)
        float speed = (float)(((packet[17] << 8) | packet[18]) - two15) / 1000;
        // unsigned 16-bit int  (0 - 360 degrees)
        float theta = (float) ((packet[19] << 8) | packet[20]) / 100;
        // unsigned 16-bit int  (0 - 360 degrees) (subtract offset of 90)
        float heelAng = (float) ((packet[21] << 8) | packet[22]) / 100 - 90;
        // unsigned 16-bit int  (0 - 360 degrees) (subtract offset of 90)
        float pitchAng = (float) ((packet[23] << 8) | packet[24]) / 100 - 90;
        // unsigned 8-bit int   (0-1 on/off, 2 trim, 3 trim&tacking, 4 tacking, 5 douse, 6 hoist, 7 jibe_on_for_hoisting, 8 roll_tack)
        byte sails = packet[25];
        // unsigned 8-bit int   (1, 2, 4, 8, 9) Correction, Improper, TooEarly, PrestartFS, Prestart
        byte flags = packet[26];

        race.AddBoatData(PID, pid, chron, positionX, positionY, speed, theta, heelAng, pitchAng, sails, flags, processForward, false, 0f, 0f, 0f);
        return true;
    }

    protected bool ProcessBoatPacketV2(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 28) {
            return false;
        }

        // unsigned 16-bit int  (0 - 65535) identifies player controlling boat 
        int VID = packet[1];
        // Version 2 adds trim and grunt distance in bytes 28 to 32, so it needs a longer packet
        // than the 28-byte base.
        if (VID == 2 && packet.Length < 33) {
            return false;
        }
        int pid = (packet[4] << 8) | packet[5];

        // unsigned 32-bit int  (0 - 4,294,967,295) ms since start up
        float chron = (float) ((packet[6] << 24) | (packet[7] << 16) | (packet[8] << 8) | packet[9]) / 100;
        // unsigned 32-bit int  (0 - 2147483.647, in km) (divide by 1000, subtract offset of 2147483648)
        byte[] ba = new byte[4];
        Array.Copy(packet, 10, ba, 0, 4);
        Array.Reverse(ba);
        float positionX = (float) (BitConverter.ToUInt32(ba, 0) - two31) / 1000;
        Array.Copy(packet, 14, ba, 0, 4);
        Array.Reverse(ba);
        float positionY = (float) (BitConverter.ToUInt32(ba, 0) - two31) / 1000;
        // unsigned 16-bit int  (0 - 65.535 meters per second, offset by 15) (subtract offset of 15)
        float speed = (float)(((packet[18] << 8) | packet[19]) - two15) / 1000;
        // unsigned 16-bit int  (0 - 360 degrees)
        float theta = (float) ((packet[20] << 8) | packet[21]) / 100;
        // unsigned 16-bit int  (0 - 360 degrees) (subtract offset of 180)
        float heelAng = (float) ((packet[22] << 8) | packet[23]) / 100 - 180;
        float pitchAng = (float) ((packet[24] << 8) | packet[25]) / 100 - 180;

        // unsigned 8-bit int   (0-1 on/off, 2 trim, 3 trim&tacking, 4 tacking, 5 douse, 6 hoist, 7 jibe_on_for_hoisting, 8 roll_tack)
        byte sails = packet[26];
        // unsigned 8-bit int   (1, 2, 4, 8, 9) Correction, Improper, TooEarly, PrestartFS, Prestart
        byte flags = packet[27];
        // Versions other than 2 pass zero for trim and grunt distance.
        float trim = 0.0f;
        float gruntDistance = 0.0f;
        if (VID == 2) {
            // unsigned 16-bit short int    (0 - 655.35 % allowing for some flaps beyond 100%)
            trim = (float) ((packet[28] << 8) | packet[29]) / 100;
            // unsigned 24-bit int          (0 - 16,777.215 km)
            gruntDistance = (float) ((packet[30] << 16) | (packet[31] << 8) | packet[32]) / 1000;
        }

        race.AddBoatData(PID, pid, chron, positionX, positionY, speed, theta, heelAng, pitchAng, sails, flags, processForward, false, trim, gruntDistance, 0);
        return true;
    }

    /// <summary>
    /// Processes the packet mid rounding time.
    /// </summary>
    /// <param name="race">race managed by this PacketProcessor</param>
    /// <param name="packet">packet containing data</param>
    /// <param name="processForward">If set to <c>true</c> process forwards for reliability</param>
    protected override bool ProcessRoundingTimePacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 10) {
            return false;
        }

        int pid = (packet[3] << 8) | packet[4];
        int index = packet[5];
        float t = (float) ((packet[6] << 24) | (packet[7] << 16) | (packet[8] << 8) | packet[9]) / 100;
        // A zero time means the mark has not been rounded, so the packet is accepted but not
        // recorded.
        if (t > 0) {
            race.AddMarkRoundTime(pid, index, t);
        }
        return true;
    }


    /// <summary>
    /// Processes the buoy packet.
    /// </summary>
    /// <param name="race">race managed by this PacketProcessor</param>
    /// <param name="packet">packet containing data</param>
    /// <param name="processForward">If set to <c>true</c> process forwards for reliability</param>
    protected override bool ProcessBuoyPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 20) {
            return false;
        }

        // unsigned 16-bit int  (0 - 65535) identifies player controlling boat 
        int pid = (packet[3] << 8) | packet[4];
        // unsigned 16-bit int  (0 - 65536)
        int state = (packet[5] << 8) | packet[6];
        // unsigned 16-bit int
        byte model = packet[7];
        // unsigned 32-bit int  (0 - 4,294,967,295) ms since start up
        float chron = (float) ((packet[8] << 24) | (packet[9] << 16) | (packet[10] << 8) | packet[11]) / 100;
        // unsigned 32-bit int  (0 - 2147483.647, in km) (divide by 1000, subtract offset of 2147483648)
        byte[] ba = new byte[4];
        Array.Copy(packet, 12, ba, 0, 4);
        Array.Reverse(ba);
        float positionX = (float) (BitConverter.ToUInt32(ba, 0) - two31) / 1000;
        Array.Copy(packet, 16, ba, 0, 4);
        Array.Reverse(ba);
        float positionY = (float) (BitConverter.ToUInt32(ba, 0) - two31) / 1000;
        float theta = -1;
        // Heading is optional in V1 mark packets. Without bytes 20 and 21 it stays at -1 as a "no
        // heading" value, which the writer turns back into 0.
        if (packet.Length >= 22) { // unsigned 16-bit int  (? - ? km)
            theta = (float) ((packet[20] << 8) | packet[21]) / 100;
        }

        race.AddBuoyData(pid, state, model, positionX, positionY, chron, theta);
        return true;
    }

    protected bool ProcessAudioPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 3) {
            return false;
        }

        int PID = packet[0];
        int VID = packet[1];
        int noChannels = packet[2];
        Debug.Log("Got Audio Packet");
        Debug.Log("packet: ");
        Debug.Log("VID: " + VID);
        Debug.Log("noChannels: " + noChannels);

        // An empty channel list is a valid packet with nothing to assign.
        if (noChannels == 0) {
            return true;
        }

        // Each channel takes one byte after the 3-byte header, holding the boat for that channel
        // index.
        if (packet.Length < 3 + noChannels) {
            return false;
        }

        for (int thisChannel = 0; thisChannel < noChannels; thisChannel++) {
            if (!AssignBoatAudioChannel(race, thisChannel, VID, packet[3+thisChannel])) {
                Debug.Log("Could not Process Audio Packet: " + packet[3 + thisChannel] + " on Boat " + thisChannel + " on version: " + VID);
            }
        }
        return true;
    }

    protected bool AssignBoatAudioChannel(YachtRace race, int thisChannel, int VID, int thisBoat) {
        Debug.Log("thisBoat: " + thisBoat + " Version: " + VID + " thisChannel: " + thisChannel);
        race.AddAudioStream(thisBoat, thisChannel, false);
        return true;
    }

    protected bool ProcessBuoyPacketV2(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 25) {
            return false;
        }

        // unsigned 8-bit int  (1 - 255) version number (make sure we can process this packet)
        int VID = packet[1];
        // unsigned 16-bit int  (0 - 65535) identifies the buoy
        int pid = (packet[4] << 8) | packet[5];
        int state = (packet[6] << 8) | packet[7];
        byte model = packet[8];
        // unsigned 32-bit int  (0 - 4,294,967,295) ms since start up
        float chron = (float)((packet[9] << 24) | (packet[10] << 16) | (packet[11] << 8) | packet[12]) / 100;
        // unsigned 32-bit int  (0 - 2147483.647, in km) (divide by 1000, subtract offset of 2147483648)
        byte[] ba = new byte[4];
        Array.Copy(packet, 13, ba, 0, 4);
        Array.Reverse(ba);
        float positionX = (float)(BitConverter.ToUInt32(ba, 0) - two31) / 1000;
        Array.Copy(packet, 17, ba, 0, 4);
        Array.Reverse(ba);
        float positionY = (float)(BitConverter.ToUInt32(ba, 0) - two31) / 1000;
        // unsigned 16-bit int  (? - ? km)
        float theta = (float) ((packet[21] << 8) | packet[22]) / 100;
        int firstLegVisible = packet[23];
        int lastLegVisible = packet[24];

        race.AddBuoyData(pid, state, model, positionX, positionY, chron, theta, firstLegVisible, lastLegVisible);
        return true;
    }


    protected override bool ProcessAdvantageLinePacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 7) {
            return false;
        }

        int state = packet[3];
        // The 24-bit value is passed on without any scaling.
        float workingTemp = (packet[4] << 16 | packet[5] << 8 | packet[6]);
        race.AddAdvantageLineState(new AdvLineState(state, workingTemp));
        return true;
    }

    protected override bool ProcessPenaltyPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 10) {
            return false;
        }

        int pid = (packet[3] << 8) | packet[4];

        // The penalty time is a 24-bit count of tenths of a second. A raw value of 305 becomes
        // 30.5.
        float timePenalty = (packet[5] << 16 | packet[6] << 8 | packet[7]) / 10.0f;
        int number = packet[8];
        int type = packet[9];

        race.AddPenaltyData(pid, timePenalty, type, number);
        return true;
    }

    /// <summary>
    /// yet to be defined.
    /// </summary>
    /// <param name="race">race managed by this PacketProcessor</param>
    /// <param name="packet">packet containing data</param>
    protected override bool ProcessStateNotificationsPacket(YachtRace race, byte[] packet, bool processForward) {
        return true;
    }

    /// <summary>
    /// Logs the text message contained in the packet.
    /// </summary>
    /// <param name="race">race managed by this PacketProcessor</param>
    /// <param name="packet">packet containing data</param>
    protected override bool ProcessMessagePacket(YachtRace race, byte[] packet, bool processForward) {
        // There is no length check here. A short or truncated packet throws, and the catch logs
        // the error and still reports success.
        try {
            int sender = packet[3]; // for now, this will always be 0
            int len = packet[4];
            // determine actual length -- counts all numbers, even 0s.  i.e. "hi0" -> len = 3
            string message = Encoding.ASCII.GetString(packet, 5, len);

            Debug.Log("Message: " + message + len + sender);
        } catch (Exception e) {
            Debug.Log("Error processing message" + e); // just in case
        }
        return true;
    }

    protected override bool ProcessCourseBoundaryPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 8) {
            return false;
        }

        // unsigned 32-bit int (in seconds, instead of ms)
        float chron =  (float) ((packet[3] << 24) | (packet[4] << 16) | (packet[5] << 8) | packet[6]) / 100;
        // unsigned 8-bit int (number of points in message)
        byte numPoints = packet[7];
        // Each point uses 8 bytes: 4 for x and 4 for y, after the 8-byte header. For example, 3
        // points need 8 + 24 = 32 bytes.
        if (packet.Length < 8 + numPoints * 8) {
            return false;
        }
        int pos = 0;
        float x,y;
        Vector3[] points = new Vector3[numPoints];

        byte[] ba = new byte[4];
        for (int i = 0; i < numPoints; i++) {
            pos = i * 8;
            // unsigned 32-bit int  (0 - 2147483.647, in km) (divide by 1000, subtract offset of 2147483648)
            Array.Copy(packet, 8 + pos, ba, 0, 4);
            Array.Reverse(ba);
            x = (float) (BitConverter.ToUInt32(ba, 0) - two31) / 1000;
            // unsigned 32-bit int  (0 - 2147483.647, in km) (divide by 1000, subtract offset of 2147483648)
            Array.Copy(packet, 12 + pos, ba, 0, 4);
            Array.Reverse(ba);
            y = (float) (BitConverter.ToUInt32(ba, 0) - two31) / 1000;
            // Wire y maps to Unity z, putting the boundary on the horizontal plane.
            points[i] = new Vector3(x, 0, y);
        }

        race.UpdateCourseBoundary(chron, points);
        return true;
    }

    public override void SetupYacht(YachtController yc, int key) {
    }

    #region LOCAL_SIMULATION

    /// <summary>
    /// Writes CourseInfo packets.
    /// </summary>
    protected override void WriteCourseinfoPackets(BinaryGenerator bg, YachtRace race) {
        ushort racenum = (ushort) race.ID;
        uint startT = (uint) race.RaceTimeLink.raceStartDateAndTime.Subtract(
            new DateTime(1970, 1, 1)).TotalSeconds;
        ushort angle = (ushort) race.courseAngle;
        // The race-count byte is filled from the number of legs.
        byte numRacers = (byte) race.numLegs();
        byte rstatus = (byte) race.raceStatus;
        List<byte> c_packet = new List<byte>();
        bg.StartPacket(c_packet);
        bg.AddByte(c_packet, (byte) CourseInfo);
        bg.AddBytes(c_packet, racenum);
        bg.AddBytes(c_packet, startT);
        bg.AddByte(c_packet, numRacers);
        // The value is written as the raw course angle truncated to ushort, matching the reader,
        // which uses the raw value directly.
        bg.AddBytes(c_packet, angle); // in degrees + 180
        bg.AddByte(c_packet, rstatus);
        bg.EndPacket(c_packet);
        bg.WritePacket(c_packet);
    }

    /// <summary>
    /// Writes Wind packets.
    /// </summary>
    protected override void WriteWindPackets(BinaryGenerator bg, YachtRace race) {
        if (!race.WindMgr) {
            // not supported by the race...
            return;
        }
        ushort racenum = (ushort) race.ID;

        foreach (WindData w in race.WindMgr.Winds) {
            List<byte> wind_packet = new List<byte>();

            // unsigned 24 bit int ms since start up
            uint time = (uint) w.chron;
            byte[] b_bytes = BitConverter.GetBytes(time);
            // GetBytes returns host (little-endian) order. Reversing it gives big-endian, and the
            // lower three bytes (indices 1 to 3) form the 24-bit time field.
            Array.Reverse(b_bytes);

            // unsigned 16-bit int meters per second (0 - 65.536)
            ushort speed = (ushort) (w.speed * 1000);
            // unsigned 16-bit int degrees (0 - 360)
            ushort theta = (ushort) (w.theta * 100);
            // unsigned 16-bit int degrees (0 - 360)
            ushort uwalpha = (ushort) (w.uwLLAngle * 100);
            // unsigned 16-bit int degrees (0 - 360)
            ushort dwalpha = (ushort) (w.dwLLAngle * 100);

            bg.StartPacket(wind_packet);
            bg.AddByte(wind_packet, (byte) Wind);
            bg.AddBytes(wind_packet, racenum);
            bg.AddBytes(wind_packet, b_bytes, 1, 3);
            bg.AddBytes(wind_packet, speed);
            bg.AddBytes(wind_packet, theta);
            bg.AddBytes(wind_packet, uwalpha);
            bg.AddBytes(wind_packet, dwalpha);
            bg.EndPacket(wind_packet);
            bg.WritePacket(wind_packet);
        }
    }

    /// <summary>
    /// Writes Boat packets.
    /// </summary>
    protected override void WriteBoatPackets(BinaryGenerator bg, YachtRace race) {
        ushort racenum = (ushort) race.ID;

        foreach (YachtWrapper yw in race.Yachts) {
            // unsigned 16-bit int  pid
            ushort pid = (ushort) yw.contr.ID;
            foreach (PosRotTime reading in yw.contr.Positions) {
                // When Reduce is on, readings are kept only if their time is close to an even
                // second, within writeoutTimeMargin, which thins out the replay data.
                if(Reduce && !Mathf.Approximately(reading.chron%2,0) &&
                        Mathf.Abs(reading.chron%2-2) > StartupConfig.Instance.writeoutTimeMargin) {
                    continue;
                }
                // Readings more than 305 seconds before the race start are skipped to keep the
                // output small.
                if (reading.chron <= race.RaceTimeLink.raceStartTime - 305) { // help minimize date
                    continue;
                }
                if (!reading.dataPnt) {
                    continue;
                }

                List<byte> boat_packet = new List<byte>();
                // unsigned 32-bit int  ms since start up
                uint chron = (uint) (reading.chron * 100);
                // unsigned 32-bit int  in km * 1000 + offset (2147483648)
                uint posx = (uint) (Math.Round(reading.positionX * 1000.0) + two31);
                uint posy = (uint) (Math.Round(reading.positionY * 1000.0) + two31);
                // unsigned 16-bit int   meters per second (0 - 65.536) offset by 15 (add 15)
                ushort speed = (ushort)(two15);
                // unsigned 16-bit int  degrees (0 - 360)  
                ushort theta = (ushort) (reading.theta * 100);
                // unsigned 16-bit int  offset by 90 (degrees) (add 90)
                ushort heelAng = (ushort) ((reading.heelAng + 90.0f) * 100);
                // unsigned 16-bit int  offset by 90 (degrees) (add 90)
                ushort pitchAng = (ushort) (90.0f * 100);
                // unsigned 8-bit int   (0-1 on/off, 2 trim, 3 trim&tacking, 4 tacking, 5 douse, 6 hoist, 7 jibe_on_for_hoisting, 8 roll_tack)
                byte sails = reading.sails;
                // unsigned 8-bit int   (0: none, 1: Correction, 2: Improper, 4: TooEarly, 8: PrestartFS, 9: Prestart)
                byte flags = (byte) 0;

                bg.StartPacket(boat_packet);
                // The writer emits V1 boat packets, so heel uses the +90 offset and the 27-byte
                // layout that ProcessBoatPacket reads.
                bg.AddByte(boat_packet, (byte) Boat);
                bg.AddBytes(boat_packet, racenum);
                bg.AddBytes(boat_packet, pid);
                bg.AddBytes(boat_packet, chron);
                bg.AddBytes(boat_packet, posx);
                bg.AddBytes(boat_packet, posy);
                bg.AddBytes(boat_packet, speed);
                bg.AddBytes(boat_packet, theta);
                bg.AddBytes(boat_packet, heelAng);
                bg.AddBytes(boat_packet, pitchAng);
                bg.AddByte(boat_packet, sails);
                bg.AddByte(boat_packet, flags);
                bg.EndPacket(boat_packet);
                bg.WritePacket(boat_packet);
            }
        }
    }

    /// <summary>
    /// Writes Rounding Time packets.
    /// </summary>
    protected override void WriteRoundingTimePackets(BinaryGenerator bg, YachtRace race) {
        ushort racenum = (ushort) race.ID;
        foreach (YachtWrapper yw in race.Yachts) {
            ushort pid = (ushort) yw.contr.ID;
            float[] rtimes = yw.contr.getMarkTimes();
            for (int i = 0; i < rtimes.Length; i++) {
                // 100000 marks a mark that has not been rounded, so no packet is written for it.
                if (rtimes[i] == 100000) {
                    continue;
                }

                List<byte> rt_packet = new List<byte>();

                byte index = (byte) i;
                // unsigned 32-bit int ms since start up
                uint seconds = (uint) (rtimes[i] * 100);

                bg.StartPacket(rt_packet);
                bg.AddByte(rt_packet, (byte) RoundingTime);
                bg.AddBytes(rt_packet, racenum);
                bg.AddBytes(rt_packet, pid);
                bg.AddByte(rt_packet, index);
                bg.AddBytes(rt_packet, seconds);
                bg.EndPacket(rt_packet);
                bg.WritePacket(rt_packet);
            }
        }
    }

    protected void WriteBuoyPackets2(BinaryGenerator bg, YachtRace race) {
        ushort racenum = (ushort) race.ID;
        foreach (BuoyWrapper bw in race.Buoys) {
            ushort pid = (ushort) bw.contr.ID;
            byte model = (byte) bw.contr.model;
            // unsigned 32-bit int  ms since start up
            // unsigned 32-bit int  in km (divide by 1000, subtract offset of 2147483648)
            foreach (BuoyPosRotTime reading in bw.contr.Positions) {
                List<byte> mark_packet = new List<byte>();

                int state = reading.state;
                uint chron = (uint) (reading.chron * 100);
                uint posx = (uint) (Math.Round(reading.positionX * 1000.0) + two31);
                uint posy = (uint) (Math.Round(reading.positionY * 1000.0) + two31);
                // This writer uses the V1 mark layout with no version byte. The heading is written
                // as 0 when it is negative.
                ushort theta = reading.theta < 0 ? (ushort)0 : (ushort) (reading.theta * 100);

                bg.StartPacket(mark_packet);
                bg.AddByte(mark_packet, (byte) Mark);
                bg.AddBytes(mark_packet, racenum);
                bg.AddBytes(mark_packet, pid);
                bg.AddBytes(mark_packet, (ushort) state);
                bg.AddByte(mark_packet, model);
                bg.AddBytes(mark_packet, chron);
                bg.AddBytes(mark_packet, posx);
                bg.AddBytes(mark_packet, posy);
                bg.AddBytes(mark_packet, theta);
                bg.EndPacket(mark_packet);
                bg.WritePacket(mark_packet);
            }
        }
    }

    protected override void WriteBuoyPackets(BinaryGenerator bg, YachtRace race) {
        ushort racenum = (ushort) race.ID;
        byte VID = 1;
        int firstLegVisible = 0;
        int lastLegVisible = 0;
        foreach (BuoyWrapper bw in race.Buoys) {
            ushort pid = (ushort) bw.contr.ID;
            byte model = (byte) bw.contr.model;
            firstLegVisible = bw.contr.firstLegVisible;
            lastLegVisible = bw.contr.lastLegVisible;
            // unsigned 32-bit int  ms since start up
            // unsigned 32-bit int  in km (divide by 1000, subtract offset of 2147483648)
            foreach (BuoyPosRotTime reading in bw.contr.Positions) {
                // Thinning applies only to readings whose state has bit 0 set. Other readings are
                // always written, subject to the pre-start cutoff.
                if(Reduce && !Mathf.Approximately((int)reading.chron%2,0) &&
                        Mathf.Abs(reading.chron%2-2) > StartupConfig.Instance.writeoutTimeMargin
                        && (reading.state&1) != 0) {
                    continue;
                }
                if(reading.chron <= race.RaceTimeLink.raceStartTime-305) { // help minimize date
                    continue;
                }

                List<byte> mark_packet = new List<byte>();

                ushort state = (ushort) reading.state;
                uint chron = (uint) (reading.chron * 100);
                uint posx = (uint) (Math.Round(reading.positionX * 1000.0) + two31);
                uint posy = (uint) (Math.Round(reading.positionY * 1000.0) + two31);
                // Negative headings, including the -1 "no heading" value, are written as 0.
                ushort theta = reading.theta < 0 ? (ushort)0 : (ushort) (reading.theta * 100);

                bg.StartPacket(mark_packet);
                // Mark packets are written in V2 layout with version 1. The field order matches
                // ProcessBuoyPacketV2, with the race ID at bytes 2 and 3.
                bg.AddByte(mark_packet, (byte) MarkV2);
                bg.AddByte(mark_packet, VID);
                bg.AddBytes(mark_packet, racenum);
                bg.AddBytes(mark_packet, pid);
                bg.AddBytes(mark_packet, state);
                bg.AddByte(mark_packet, model);
                bg.AddBytes(mark_packet, chron);
                bg.AddBytes(mark_packet, posx);
                bg.AddBytes(mark_packet, posy);
                bg.AddBytes(mark_packet, theta);
                // Visible-leg numbers are truncated to a single byte each.
                bg.AddByte(mark_packet, (byte) firstLegVisible);
                bg.AddByte(mark_packet, (byte) lastLegVisible);
                bg.EndPacket(mark_packet);
                bg.WritePacket(mark_packet);
            }
        }
    }

    protected override void WriteAdvantageLinePackets(BinaryGenerator bg, YachtRace race) {
    }

    protected override void WritePenaltyPackets(BinaryGenerator bg, YachtRace race) {
        ushort racenum = (ushort)race.ID;
        foreach (YachtWrapper yw in race.Yachts) {
            ushort pid = (ushort)yw.contr.ID;
            foreach (Penalty pen in yw.contr.penalties.PenList) {
                List<byte> penalty_packet = new List<byte>();
                // Penalty time is stored in tenths of a second. Only the low three big-endian
                // bytes are sent, so values above 16777215 tenths wrap.
                uint timePen = (uint)(pen.timePen * 10);
                byte num = (byte) pen.number;
                byte type = (byte)pen.type;
                uint dummyInt = 0;

                byte[] ba = BitConverter.GetBytes(timePen);
                Array.Reverse(ba);

                bg.StartPacket(penalty_packet);
                bg.AddByte(penalty_packet, (byte) this.Penalty);
                bg.AddBytes(penalty_packet, racenum);
                bg.AddBytes(penalty_packet, pid);
                bg.AddBytes(penalty_packet, ba, 1, 3);
                bg.AddByte(penalty_packet, num);
                bg.AddByte(penalty_packet, type);
                // Four trailing zero bytes pad the penalty packet after the type byte.
                bg.AddBytes(penalty_packet, dummyInt);
                bg.EndPacket(penalty_packet);
                bg.WritePacket(penalty_packet);
            }
        }
    }

    protected override void WriteStateNotificationsPackets(BinaryGenerator bg, YachtRace race) {
    }

    protected override void WriteCourseBoundaryPackets(BinaryGenerator bg, YachtRace race) {
        if(!race.Boundary) {
            return;
        }

        ushort racenum = (ushort)race.ID;
        foreach(BoundaryDefinition bound in race.Boundary.history) {
            List<byte> boundary_packet = new List<byte>();
            uint chron = (uint) (bound.Time*100);
            // The point count is a single byte, so only counts up to 255 fit. The reader reads the
            // same byte as its loop count.
            byte numPoints = (byte) bound.Points.Length;

            bg.StartPacket(boundary_packet);
            bg.AddByte(boundary_packet, (byte) CourseBoundary);
            bg.AddBytes(boundary_packet, racenum);
            bg.AddBytes(boundary_packet, chron);
            bg.AddByte(boundary_packet, numPoints);

            foreach(Vector3 pt in bound.Points) {
                // Boundary z is written in the y slot, matching the reader's mapping back to z.
                uint x = (uint) (Math.Round(pt.x * 1000.0) + two31);
                uint z = (uint) (Math.Round(pt.z * 1000.0) + two31);

                bg.AddBytes(boundary_packet, x);
                bg.AddBytes(boundary_packet, z);
            }

            bg.EndPacket(boundary_packet);
            bg.WritePacket(boundary_packet);
        }
    }

    protected override void ProcessWindPointPacket(YachtRace race, byte[] packet, bool processForward) {
        // Longitude takes bytes 12 to 15; speed (16 to 17) and direction (18 to 19) follow it.
        if (packet.Length < 20) {
            return;
        }

        int version = packet[1];
        int windpointId = packet[2];
        int isTrueWind = packet[3];
        float chron = (float)((packet[4] << 24) | (packet[5] << 16) | (packet[6] << 8) | packet[7]) / 100;
        byte[] ba = new byte[4];

        Array.Copy(packet, 8, ba, 0, 4);
        double lat = BitPosition(ba) / 10000f;

        Array.Copy(packet, 12, ba, 0, 4);
        double longitude = BitPosition(ba) / 10000f;

        float speed = (float)((packet[16] << 8) | packet[17]) / 100;
        float dir = (float)((packet[18] << 8) | packet[19]) / 100;
        float posX = 0.0f, posY = 0.0f;
        double tempX = 0.0, tempY = 0.0;
        int ind1 = 0, ind2 = 0;

        // World coordinates are taken relative to the race texture's UTM offset, so wind points
        // line up with the other decoded positions.
        UTMConverter.latlon2utm(lat, longitude, 361, ref ind1, ref ind2, out tempX, out tempY);

        posX = (float)(tempX - race.texContr.offsetX);
        posY = (float)(tempY - race.texContr.offsetY);

        race.AddWindPointData(windpointId, isTrueWind, chron, posX, posY, speed, dir);
    }

    #endregion
}
