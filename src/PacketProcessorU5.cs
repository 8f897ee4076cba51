/*
 * Decoder for a packet format that adds its own yacht setup, ranking, boat, mark and course
 * boundary decoding on top of TorronixPacketProcessor. Positions arrive as offset latitude and
 * longitude at a 10^7 scale. They are decoded in double for boats and in float for marks and
 * boundary nodes, then projected to UTM and shifted by the race texture controller's offset.
 * Ranking packets carry a block of fixed-size per-boat records, each handed to the race in turn.
 * SetupYacht takes its numbers from the team bits of the key and fills labels, textures and colour
 * from the matching TextureController entry.
 */
using System;
using UnityEngine;

public class PacketProcessorU5 : TorronixPacketProcessor {
    public PacketProcessorU5() {

    }

    public override void SetupYacht(YachtController yc, int key) {
        int boat_nr = 0;
        // Only the team bits, 6 to 14, set anything here: key 67909 gives team 37, which also
        // becomes boatNum.
        boat_nr = key >> 15;
        yc.team = (key >> 6) & 0b111111111;
        // boatNum always equals the team here, with no forced fleet racing branch.
        yc.boatNum = yc.team;
        TextureController TC;
        // The texture bank is looked up by object name first, then by tag. If neither finds it,
        // the call on null throws, is caught below, and setup stops after the numbers.
        GameObject go = GameObject.Find(StateController.textureBankTag);
        if (!go) {
            go = GameObject.FindWithTag(StateController.textureBankTag);
        }

        try {
            TC = go.GetComponent<TextureController>();
        } catch (Exception e) {
            Debug.Log("TextureController Fail:");
            Debug.Log(e + " " + StateController.textureBankTag);
            return;
        }
        int boatEntryIndex = TC.getBoatEntryByBowNumber(yc.team);
        // A negative bow number marks a lookup miss, and only the fallback labels are set. On a
        // hit the GameObject is also renamed to YACHT_ plus the team name, and customData is
        // copied.
        if (TC.yachtEntries[boatEntryIndex].bowNumber < 0) {
            yc.teamName = "BowNumber " + yc.team;
            yc.teamLabel = "BowNumber " + yc.team;
            yc.legendHover = "BowNumber " + yc.team;
        } else {
            yc.gameObject.name = "YACHT_" + TC.yachtEntries[boatEntryIndex].teamName;
            yc.teamName = TC.yachtEntries[boatEntryIndex].teamName;
            yc.teamLabel = TC.yachtEntries[boatEntryIndex].teamLabel;
            yc.legendHover = TC.yachtEntries[boatEntryIndex].legendHover;
            yc.customData = TC.yachtEntries[boatEntryIndex].customData;
        }
        yc.Flag = TC.yachtEntries[boatEntryIndex].flag;
        // Flag and boat textures are applied only when the entry has them, so a missing one leaves
        // the yacht's current one in place.
        if (TC.yachtEntries[boatEntryIndex].flagTexture != null) {
            yc.flagIcon = TC.yachtEntries[boatEntryIndex].flagTexture;
        }
        if (TC.yachtEntries[boatEntryIndex].boatTexture != null) {
            yc.BroadcastMessage("setYachtTexture", TC.yachtEntries[boatEntryIndex].boatTexture, SendMessageOptions.DontRequireReceiver);
        }

        if (TC.eventBowSticker) {
            yc.BroadcastMessage("setBoatSticker", TC.eventBowSticker, SendMessageOptions.DontRequireReceiver);
        }

        // The grid cell comes from the team number rather than the entry's position, and fewer
        // than two entries still use 32 columns.
        if (TC.colorBoard && TC.yachtEntries[boatEntryIndex].colour.a < 0.1f) {
            //Grid size.
            float availableColumns = Mathf.Min(32, TC.yachtEntries.Length < 2 ? 32 : TC.yachtEntries.Length);
            // Example with 40 entries and team 37: 32 columns, 2 rows and nColumnMax 2. col is
            // 5/32 and rowIndex is floor(37/32)+1 = 2, so row is 1.0. With one entry there are 32
            // columns and floor(1/32)+1 = 1 row, raised to nColumnMax 2.
            float availableRows = Mathf.Floor(TC.yachtEntries.Length / availableColumns) + 1;
            float nColumnMax = Mathf.RoundToInt(Mathf.Max(availableRows, 2)); // we should have atleast 2 columns. 

            //Boat Index Repeated by Grid Size. 
            float col = Mathf.Repeat(yc.team, availableColumns) / availableColumns;

            // Row = Boat index divided by grid size.
            float rowIndex = Mathf.Floor(yc.team / availableColumns) + 1;
            float row = rowIndex / nColumnMax;

            // Scales the cell's fractions by the board's pixel size to pick the sampled pixel.
            yc.colour = TC.colorBoard.GetPixel(Mathf.RoundToInt(col * TC.colorBoard.width), Mathf.RoundToInt(row * TC.colorBoard.height));
        } else {
            yc.colour = TC.yachtEntries[boatEntryIndex].colour;
        }

        if (PatchImport.Instance != null) {
            // Registers the yacht with PatchImport when an instance exists.
            PatchImport.Instance.addYachtCall(yc, yc.team);
        }
    }

    protected override void ProcessRankingPacket(YachtRace race, byte[] packet, bool processForward) {
        // The header is 9 bytes: type at 1, race ID at 2 and 3, time in hundredths at 4 to 7, and
        // boat count at 8.
        if (packet.Length < 9) {
            return;
        }
        int packetType = packet[1];
        
        int iRaceID = ((packet[2] << 8) | packet[3]);
        if(race.ID != iRaceID) {
            //Unity's not ready for this data.
            return;
        }

        float time = ((packet[4] << 24) | (packet[5] << 16) | (packet[6] << 8) | packet[7]) / 100.0f;
        byte numBoats = packet[8];
        // Record layout: bow number (2 bytes); current rank, overall rank and leg (1 byte each);
        // distance travelled (3 bytes); distance to leader and time to leader (2 bytes each).
        // Distances and time are in tenths.
        int structSize = 12; // Each boat has 12 bytes of data.
        // Two boats need 9 + 24 = 33 bytes. A short packet is dropped whole, and a count of 0 adds
        // nothing.
        if (packet.Length < 9 + numBoats * structSize) {
            return;
        }

        for(int i = 0; i < numBoats; i++) {
            int BowNumber = ((packet[i * structSize + 9] << 8) | packet[i * structSize + 10]);
            int currentRank = ((packet[i * structSize + 11]));
            int overallRank = ((packet[i * structSize + 12]));
            int legNumber = ((packet[i * structSize + 13]));

            // Three bytes in tenths, so raw 12345 is 1234.5.
            float distanceTravelled = ((packet[i * structSize + 14] << 16) | (packet[i * structSize + 15] << 8) | (packet[i * structSize + 16])) / 10.0f;
            float distanceToLeader = ((packet[i * structSize + 17] << 8) | (packet[i * structSize + 18])) / 10.0f;
            float timeToLeader = ((packet[i * structSize + 19] << 8) | (packet[i * structSize + 20])) / 10.0f;
            race.AddBoatRankingData(BowNumber, time, currentRank, overallRank, legNumber, distanceTravelled, distanceToLeader, timeToLeader);
        }
    }

    protected override bool ProcessBoatPacket(YachtRace race, byte[] packet, bool processForward) {
        int packetVersion = packet[1];
        // Version 2 and later add fc, fly percentage and twa, which need 35 bytes instead of 28.
        if (packet.Length < (packetVersion > 1 ? 35 : 28)) {
            return false;
        }
        int PRID = ((packet[4] << 8) | packet[5]); // PRID
        float time = ((packet[6] << 24) | (packet[7] << 16) | (packet[8] << 8) | packet[9]) / 100.0f;
        byte[] bytes = new byte[4];
        System.Array.Copy(packet, 10, bytes, 0, 4);
        // Decoded in double at a 10^7 scale, so bytes 80 98 96 80 give 1.0.
        double latitudeCord = PacketProcessor.U5BitPosition(bytes);
        System.Array.Copy(packet, 14, bytes, 0, 4);
        double longitudeCord = PacketProcessor.U5BitPosition(bytes);
        float heel = (((packet[18] << 8) | packet[19]) - two15) / 1000.0f;
        float speed = ((packet[20] << 8) | packet[21]) / 100.0f;
        float orientation = ((packet[22] << 8) | packet[23]) / 100.0f - 180.0f;
        float pitch = ((packet[24] << 8) | packet[25]) / 100.0f - 180.0f;
        byte sailId = packet[26];
        byte boatState = packet[27];
        float fc = 0.0f;
        float flypercent = 0.0f;
        float twa = 0.0f;
        if (packetVersion > 1) {
            fc = (((packet[28] << 8) | packet[29]) / 100.0f);
            flypercent = ((packet[30] << 16) | (packet[31] << 8) | (packet[32])) / 1000.0f;
            // twa is hundredths shifted by -100, so raw 10000 is 0 and raw 14500 is 45.
            twa = ((packet[33] << 8) | packet [34]);
            twa = twa / 100.0f - 100.0f;
        }
        
        float easting = 0, northing = 0;
        double Xp = 0, Yp = 0;
        int zone = 0;
        int zoneChar = 0;
        UTMConverter.latlon2utm(latitudeCord, longitudeCord, 361, ref zone, ref zoneChar, out Xp, out Yp);
        easting = (float)(Xp - race.texContr.offsetX);
        northing = (float)(Yp - race.texContr.offsetY);
        
        // The flag after processForward is true when both coordinates are approximately 0, as when
        // both arrive as bytes 80 00 00 00, or when the time is approximately 0.
        race.AddBoatData(PID, PRID, time, easting, northing, heel, speed, orientation, pitch, sailId, boatState, processForward, ((Mathf.Approximately((float)latitudeCord, 0.0f))&&(Mathf.Approximately((float)longitudeCord, 0.0f)))||(Mathf.Approximately(time, 0.0f)), fc, flypercent, twa);
        return true;
    }

    protected override bool ProcessBuoyPacket(YachtRace race, byte[] packet, bool processForward) {
        // Needs 25 bytes, laid out as IDs and mark type at 4 to 8, time at 9 to 12, latitude and
        // longitude at 13 to 20, then orientation, repeat number and tide state.
        if (packet.Length < 25) {
            Debug.Log("Packet too small");
            return false;
        }
        int packetType = packet[1];
        int PRID = ((packet[4] << 8) | packet[5]); // PRID
        int markID = ((packet[6] << 8) | packet[7]); // MarkID
        byte markType = packet[8];
        float time = ((packet[9] << 24) | (packet[10] << 16) | (packet[11] << 8) | packet[12]) / 100.0f;
        byte[] bytes = new byte[4];
        System.Array.Copy(packet, 13, bytes, 0, 4);
        // BitPosition already divides by 1000, so the further /10000 gives the same 10^7 scale as
        // boat positions, computed in float.
        float latitudeCord = PacketProcessor.BitPosition(bytes) / 10000.0f;
        System.Array.Copy(packet, 17, bytes, 0, 4);
        float longitudeCord = PacketProcessor.BitPosition(bytes) / 10000.0f;
        float orientation = ((packet[21] << 8) | packet[22]) / 100.0f;
        int repeatNumber = packet[23];
        int tideState = packet[24];
        float easting = 0, northing = 0;
        double Xp = 0, Yp = 0;
        int zone = 0;
        int zoneChar = 0;
        UTMConverter.latlon2utm(latitudeCord, longitudeCord, 361, ref zone, ref zoneChar, out Xp, out Yp);
        easting = (float)Xp - (float)race.texContr.offsetX;
        northing = (float)Yp - (float)race.texContr.offsetY;
        race.AddBuoyData(PRID,markID, markType, easting, northing, time, orientation, repeatNumber, tideState);
        return true;
    }

    protected override bool ProcessCourseBoundaryPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 9) {
            return false;
        }
        float time = ((packet[4] << 24) | (packet[5] << 16) | (packet[6] << 8) | packet[7]) / 100.0f;
        byte NodeCount = packet[8];
        // Each node takes 8 bytes after a 9-byte header, so 3 nodes need 33 bytes. Each node is
        // decoded like a mark position and placed on the ground plane, with easting as X and
        // northing as Z.
        if (packet.Length < 9 + NodeCount * 8) {
            return false;
        }
        int nextIndex = 0;
        float easting = 0, northing = 0;
        float latitudeCord = 0;
        float longitudeCord = 0;
        Vector3[] loopCoords = new Vector3[NodeCount];
        byte[] bytes = new byte[4];
        for (int i = 0; i < NodeCount; i++) {
            nextIndex = i * 8; // 1 node = 8 bytes.
            System.Array.Copy(packet, 9 + nextIndex, bytes, 0, 4);
            latitudeCord = PacketProcessor.BitPosition(bytes) / 10000.0f;
            System.Array.Copy(packet, 13 + nextIndex, bytes, 0, 4);
            longitudeCord = PacketProcessor.BitPosition(bytes) / 10000.0f;

            double Xp = 0, Yp = 0;
            int zone = 0;
            int zoneChar = 0;
            UTMConverter.latlon2utm(latitudeCord, longitudeCord, 361, ref zone, ref zoneChar, out Xp, out Yp);
            easting = (float)Xp - (float)race.texContr.offsetX;
            northing = (float)Yp - (float)race.texContr.offsetY;
            loopCoords[i] = new Vector3(easting, 0.0f, northing);
        }
        race.UpdateCourseBoundary(time, loopCoords);
        return true;
    }
}
