/*
 * Decodes Torronix binary packets into race data for a YachtRace. The constructor assigns this
 * protocol's message type codes to inherited fields. The boat, buoy and course boundary handlers
 * read big-endian fields at fixed byte offsets and scale them. They convert longitude and latitude
 * through UTMConverter and subtract the race's texture controller offsets to get scene positions,
 * then hand the results to the race. SetupYacht unpacks a yacht key into boat number, team and
 * team ID, and takes names, textures and colour from the TextureController on the texture bank
 * object. Each handler returns false on a packet too short for its fields, without touching the
 * race.
 */
using System;
using UnityEngine;

/// <summary>
/// This is an overriden version of the pacetProcessor which contains support for the Torronix protocol. 
/// </summary>
public class TorronixPacketProcessor : MiroViaPacketProcessorV2
{
    protected int VID;

    /// <summary>
    /// Assigns this protocol's type codes to the inherited message fields; Audio (186) is numbered
    /// before AdvantageLine (187).
    /// </summary>
    public TorronixPacketProcessor()
    {
        Undefined = 255;
        HeartBeat = 176;
        CourseInfo = 177;
        Wind = 178;
        Boat = 179;
        RoundingTime = 180;
        Mark = 181;
        Penalty = 182;
        StateNotification = 183;
        Message = 184;
        CourseBoundary = 185;
        AdvantageLine = 187;
        Audio = 186;
    }

    /// <summary>
    /// Accepts every prompted packet without reading it and reports success.
    /// </summary>
    protected override bool PromptedProcessPacket(YachtRace race, byte[] packet, bool processForward)
    {
        return true;
    }

    /// <summary>
    /// Reads a boat packet, converts its position to course coordinates and hands the data to the race.
    /// </summary>
    protected override bool ProcessBoatPacket(YachtRace race, byte[] packet, bool processForward)
    {
        // 28 bytes is the minimum for version 1, whose last field is the windward flag in byte 27.
        if (packet == null || packet.Length < 28)
        {
            return false;
        }
        // Byte 1 is the packet version: version 2 adds the nearest-point fields in bytes 28–32 (33
        // bytes), and version 3 adds a second height in bytes 33–34 (35 bytes).
        int VVer = packet[1];
        if ((VVer > 1 && packet.Length < 33) || (VVer > 2 && packet.Length < 35))
        {
            return false;
        }
        int yachtID = (packet[4] << 8 | packet[5]);
        // Time is a 32-bit big-endian count of hundredths, so bytes 00 00 04 B0 (1200) give 12.0.
        float time = (((packet[6] << 24) | (packet[7] << 16) | (packet[8] << 8) | packet[9]) / 100.0f);
        byte[] bytes = new byte[4];
        System.Array.Copy(packet, 10, bytes, 0, 4);
        // Longitude is in bytes 10–13 and latitude in bytes 14–17; the same 4-byte buffer is
        // reused for both.
        float lgPos = BitPosition(bytes) / 1000f;
        System.Array.Copy(packet, 14, bytes, 0, 4);
        float ltPos = BitPosition(bytes) / 1000f;
        // Height is stored with two15 added, so two15 is taken off before scaling to thousandths.
        float height = ((packet[18] << 8) | packet[19]) - two15;
        height /= 1000f;
        float boatSpeed = ((packet[20] << 8) | packet[21]) / 100.0f;
        // Heading and heel are stored as hundredths of a degree plus 180, so raw 18000 gives 0 and
        // raw 9000 gives -90.
        float boatHeading = (((packet[22] << 8) | packet[23]) / 100.0f) - 180f;
        float boatHeel = (((packet[24] << 8) | packet[25]) / 100.0f) - 180f;
        byte hydraulicFlag = packet[26];
        byte windwardFlag = packet[27];
        float nearestPointAngle = 0;
        float nearestPointDistance = 0;

        if (VVer > 1)
        {
            nearestPointAngle = ((packet[28] << 8) | packet[29]) / 100.0f;
            // The distance is a 24-bit value in thousandths; before version 2, the angle and
            // distance both stay 0.
            nearestPointDistance = (packet[30] << 16 | packet[31] << 8 | packet[32]) / 1000f;
        }

        if (VVer > 2)
        {
            // Version 3 replaces the height from bytes 18–19 with this one, using the same
            // encoding.
            height = ((packet[33] << 8) | packet[34]) - two15;
            height /= 1000f;
        }

        float xPos = 0;
        float yPos = 0;

        double modX = 0;
        double modY = 0;
        int zone = 0;
        int zoneChar = 0;
        // Longitude is passed before latitude, and subtracting the texture controller's offsets
        // moves the UTM result into scene coordinates.
        UTMConverter.latlon2utm(lgPos, ltPos, 361, ref zone, ref zoneChar, out modX, out modY);
        xPos = (float)(modX - race.texContr.offsetX);
        yPos = (float)(modY - race.texContr.offsetY);
        race.AddBoatData(PID, yachtID, time, xPos, yPos, height, boatSpeed, boatHeading, boatHeel, hydraulicFlag, windwardFlag, processForward, false, nearestPointAngle, nearestPointDistance, 0f);
        return true;
    }

    /// <summary>
    /// Sets up a yacht from its key: boat number, team and team ID. Names, flag, textures and colour come from the TextureController's yacht entries; entries without a team name are labelled by team number.
    /// </summary>
    public override void SetupYacht(YachtController yc, int key)
    {

       
        int boatNumber = 0;
        int teamid = 1;
        // The key packs three fields: bits 15 and up hold the boat number, bits 6–14 the team
        // (0–511) and bits 0–5 the team ID (0–63). Key 65859 gives boat 2, team 5, team ID 3.
        boatNumber = key >> 15;
        yc.team = key >> 6 & 511;
        teamid = key & 63;
        yc.setBoatNum(boatNumber);
        if (StateController.forceLVFleetRacing)
        {
            // In forced fleet racing, the boat number becomes the zero-based team ID.
            yc.boatNum = teamid - 1;
        }

        TextureController tc;
        GameObject textureBank = GameObject.Find(StateController.textureBankTag);
        // The same string is tried first as an object name, then as a tag.
        if (!textureBank)
        {
            textureBank = GameObject.FindWithTag(StateController.textureBankTag);
        }
        try
        {
            // If neither lookup found an object, this throws; the failure is logged, and the yacht
            // keeps only its numbers and team.
            tc = textureBank.GetComponent<TextureController>();
        }
        catch (Exception e)
        {
            Debug.Log("TextureController Fail:");
            Debug.Log(e + " " + StateController.textureBankTag);
            return;
        }

        // Teams are one-based, so team 0 falls back to the first entry and teams past the end fall
        // back to the last.
        int index = Mathf.Clamp(yc.team - 1, 0, tc.yachtEntries.Length - 1);

        // An empty name or "NONE" marks an unnamed entry, which still supplies its flag but gets
        // labels such as "Boat 5" and no boat texture.
        if (tc.yachtEntries[index].teamName != string.Empty && tc.yachtEntries[index].teamName != "NONE")
        {
            yc.teamName = tc.yachtEntries[index].teamName;
            yc.teamLabel = tc.yachtEntries[index].teamLabel;
            yc.legendHover = tc.yachtEntries[index].legendHover;
            yc.Flag = tc.yachtEntries[index].flag;
            yc.BroadcastMessage("setYachtTexture", tc.yachtEntries[index].boatTexture, SendMessageOptions.DontRequireReceiver);
            if (tc.eventBowSticker) yc.BroadcastMessage("setBoatSticker", tc.eventBowSticker, SendMessageOptions.DontRequireReceiver);

        }
        else
        {
            yc.Flag = tc.yachtEntries[index].flag;
            yc.name = "Boat" + yc.team;
            yc.teamName = "Boat " + yc.team;
            yc.teamLabel = "Boat " + yc.team;
            yc.legendHover = "Boat " + yc.team;
        }
        if (tc.colorBoard)
        {
            // The board is read as a grid at most 32 columns wide, with at least two rows and rows
            // counted from 1. With 10 entries, index 3 reads the pixel at 30% of the width and
            // half the height.
            float wide = Mathf.Min(32, tc.yachtEntries.Length);
            float high = Mathf.Floor(tc.yachtEntries.Length / wide) + 1;
            float dimention = Mathf.RoundToInt(Mathf.Max(high, 2));
            float xposition = Mathf.Repeat(index, wide) / wide;
            float row = Mathf.Floor(index / wide) + 1;
            float yposition = row / dimention;
            yc.colour = tc.colorBoard.GetPixel(Mathf.RoundToInt(xposition * tc.colorBoard.width), Mathf.RoundToInt(yposition * tc.colorBoard.height));
        }
        else
        {
            // Without a colour board, the entry's own colour is used.
            yc.colour = tc.yachtEntries[index].colour;
        }

        if (PatchImport.Instance != null)
        {
            PatchImport.Instance.addYachtCall(yc, yc.team);
        }
        // Sail and crew textures are picked by team ID and team, then sent to any child that
        // handles these messages; a receiver is not required.
        yc.BroadcastMessage("setYachtTexture", tc.getSailTexture(teamid, yc.team), SendMessageOptions.DontRequireReceiver);
        yc.BroadcastMessage("setCrewForTeam", tc.getCrewTexture(yc.team), SendMessageOptions.DontRequireReceiver);

    }

    protected override bool ProcessBuoyPacket(YachtRace race, byte[] packet, bool processForward)
    {
        // Buoy packets have a fixed 25-byte layout, with no version-dependent fields.
        if (packet == null || packet.Length < 25)
        {
            return false;
        }
        int VVer = packet[1];
        int SID = (packet[4] << 8 | packet[5]);
        int markNumber = (packet[6] << 8 | packet[7]);
        byte knockDown = packet[8];
        // Layout: source ID in bytes 4–5, mark number in 6–7, knock-down flag in 8, time in
        // hundredths in 9–12, longitude in 13–16 and latitude in 17–20.
        float time = (((packet[9] << 24) | (packet[10] << 16) | (packet[11] << 8) | packet[12]) / 100.0f);
        byte[] bytes = new byte[4];
        System.Array.Copy(packet, 13, bytes, 0, 4);
        float lgPos = BitPosition(bytes) / 1000f;
        System.Array.Copy(packet, 17, bytes, 0, 4);
        float ltPos = BitPosition(bytes) / 1000f;
        // Buoy height is plain hundredths, with no two15 offset as in boat packets.
        float height = (packet[21] << 8 | packet[22]) / 100.0f;
        int rateOfTurn = packet[23];
        int destroyed = packet[24];

        float xPos = 0;
        float yPos = 0;
        double modX = 0;
        double modY = 0;
        int zone = 0;
        int zoneChar = 0;
        UTMConverter.latlon2utm(lgPos, ltPos, 361, ref zone, ref zoneChar, out modX, out modY);
        xPos = (float)modX - (float)race.texContr.offsetX;
        yPos = (float)modY - (float)race.texContr.offsetY;
        race.AddBuoyData(SID, markNumber, knockDown, xPos, yPos, time, height, rateOfTurn, destroyed);
        return true;
    }

    protected override bool ProcessCourseBoundaryPacket(YachtRace race, byte[] packet, bool processForward)
    {
        // Bytes 4–7 hold the time and byte 8 the vertex count, so 9 bytes are needed before the
        // count can be checked.
        if (packet == null || packet.Length < 9)
        {
            return false;
        }
        float time = (((packet[4] << 24) | (packet[5] << 16) | (packet[6] << 8) | packet[7]) / 100.0f);
        byte numberOfVertices = packet[8];
        // Each vertex takes 8 bytes, longitude then latitude, so 3 vertices need 33 bytes and the
        // third starts at byte 25.
        if (packet.Length < 9 + numberOfVertices * 8)
        {
            return false;
        }

        int vertexCounter = 0;
        float xPos, yPos, x, z;
        Vector3[] vertices = new Vector3[numberOfVertices];
        byte[] bytes = new byte[4];
        for (int i = 0; i < numberOfVertices; i++)
        {
            vertexCounter = i * 8;
            System.Array.Copy(packet, 9 + vertexCounter, bytes, 0, 4);
            float lgPos_new = BitPosition(bytes) / 1000f;
            System.Array.Copy(packet, 13 + vertexCounter, bytes, 0, 4);
            float ltPos_new = BitPosition(bytes) / 1000f;
            //get each vector3
            double modX = 0;
            double modY = 0;
            int zone = 0;
            int zoneChar = 0;
            UTMConverter.latlon2utm(lgPos_new, ltPos_new, 361, ref zone, ref zoneChar, out modX, out modY);
            xPos = (float)modX - (float)race.texContr.offsetX;
            yPos = (float)modY - (float)race.texContr.offsetY;
            // Northing goes on the z axis, laying the boundary flat on the y = 0 plane.
            vertices[i] = new Vector3(xPos, 0f, yPos);
        }
        // A count of 0 passes an empty array to the race.
        race.UpdateCourseBoundary(time, vertices);
        return true;
    }

}
