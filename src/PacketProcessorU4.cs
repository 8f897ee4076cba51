/*
 * Decoder for a packet format whose boat, mark and course boundary packets carry offset latitude
 * and longitude, turned here into local planar coordinates; other packet types are inherited from
 * TorronixPacketProcessor. Each decoder checks a minimum length and reads big-endian fields at
 * fixed offsets. It then projects positions through UTMConverter and subtracts the race texture
 * controller's offset before handing results to the race. SetupYacht splits a yacht key into boat
 * number, team and boat index. It then fills the yacht's labels, flag, texture and colour from the
 * TextureController entry whose bow number matches the team.
 */
using System;
using UnityEngine;

public class PacketProcessorU4 : TorronixPacketProcessor {
    public PacketProcessorU4() {
    }

    public override void SetupYacht(YachtController yc, int key) {
        // Key layout: bits 15 and up are the boat number, bits 6 to 14 the team, and bits 0 to 5
        // the boat index; for example, key 67909 gives boat 2, team 37, index 5.
        int boat_nr = 0;
        boat_nr = key >> 15;
        yc.team = (key >> 6) & 0b111111111;
        int boatIndex = (key & 0b111111);
        yc.setBoatNum(boat_nr);//we do this here because this allows us to work around when we pass the wrong value to the boatnum
        if (StateController.forceLVFleetRacing) {
            // Forced fleet racing uses the key's boat index minus one, so index 5 becomes boatNum
            // 4.
            yc.boatNum = boatIndex -1;
        }
        TextureController TC;
        // The texture bank is looked up first as an object name, then as a tag.
        GameObject go = GameObject.Find(StateController.textureBankTag);
        if (!go) {
            go = GameObject.FindWithTag(StateController.textureBankTag);
        }
        // If neither lookup found an object, the call on null throws and lands here, leaving the
        // yacht with its numbers but no names, flag, texture or colour.
        try {
            TC = go.GetComponent<TextureController>();
        } catch (Exception e) {
            Debug.Log("TextureController Fail:");
            Debug.Log(e + " " + StateController.textureBankTag);
            return;
        }
        int boatEntryIndex = TC.getBoatEntryByBowNumber(yc.team);
        // A negative bow number marks a lookup miss. The fallback labels are used, but flag,
        // texture and colour still come from that entry.
        if (TC.yachtEntries[boatEntryIndex].bowNumber < 0) { // Assume nonfound.
            yc.teamName = "BowNumber " + yc.team;
            yc.teamLabel = "BowNumber " + yc.team;
            yc.legendHover = "BowNumber " + yc.team;
        } else {
            yc.teamName = TC.yachtEntries[boatEntryIndex].teamName;
            yc.teamLabel = TC.yachtEntries[boatEntryIndex].teamLabel;
            yc.legendHover = TC.yachtEntries[boatEntryIndex].legendHover;
        }
        // Outside forced fleet racing the team number replaces the boat number set above.
        if (!StateController.forceLVFleetRacing) {
            yc.boatNum = yc.team;
        }
        yc.Flag = TC.yachtEntries[boatEntryIndex].flag;
        yc.BroadcastMessage("setYachtTexture", TC.yachtEntries[boatEntryIndex].boatTexture, SendMessageOptions.DontRequireReceiver);
        if (TC.eventBowSticker) {
            yc.BroadcastMessage("setBoatSticker", TC.eventBowSticker, SendMessageOptions.DontRequireReceiver);
        }

        // A near-transparent entry colour means the colour is sampled from colorBoard instead, at
        // a grid cell chosen by the entry's position in yachtEntries.
        if (TC.colorBoard && TC.yachtEntries[boatEntryIndex].colour.a < 0.1f) {
            //Grid size.
            float availableColumns = Mathf.Min(32, TC.yachtEntries.Length);
            // Example with 40 entries and entry index 35: 32 columns, floor(40/32)+1 = 2 rows and
            // nColumnMax 2. col is 3/32 and rowIndex is floor(35/32)+1 = 2, so row is 1.0 and y
            // equals the board height. With 10 entries and index 4, col is 0.4 and row is 0.5.
            float availableRows = Mathf.Floor(TC.yachtEntries.Length / availableColumns) + 1;
            float nColumnMax = Mathf.RoundToInt(Mathf.Max(availableRows, 2)); // we should have atleast 2 columns. 

            //Boat Index Repeated by Grid Size. 
            float col = Mathf.Repeat(boatEntryIndex, availableColumns) / availableColumns;

            // Row = Boat index divided by grid size.
            float rowIndex = Mathf.Floor(boatEntryIndex / availableColumns) + 1;
            float row = rowIndex / nColumnMax;

            yc.colour = TC.colorBoard.GetPixel(Mathf.RoundToInt(col * TC.colorBoard.width), Mathf.RoundToInt(row * TC.colorBoard.height));
        } else {
            yc.colour = TC.yachtEntries[boatEntryIndex].colour;
        }

        if (PatchImport.Instance != null) {
            // Registers the yacht with PatchImport when an instance exists.
            PatchImport.Instance.addYachtCall(yc, yc.team);
        }
    }

    protected override bool ProcessBoatPacket(YachtRace race, byte[] packet, bool processForward) {
        int packetVersion = packet[1];
        // Version 2 and later add fc and fly percentage, which need 33 bytes instead of 28.
        if (packet.Length < (packetVersion > 1 ? 33 : 28)) {
            return false;
        }
        int PRID = ((packet[4] << 8) | packet[5]); // PRID
        // Time arrives in hundredths, so raw 12345 is 123.45.
        float time = ((packet[6] << 24) | (packet[7] << 16) | (packet[8] << 8) | packet[9]) / 100.0f;
        byte[] bytes = new byte[4];
        System.Array.Copy(packet, 10, bytes, 0, 4);
        // The raw unit is a millionth of a degree.
        double latitudeCord = (PacketProcessor.BitNumber(bytes) - two31) / 1000000.0;
        System.Array.Copy(packet, 14, bytes, 0, 4);
        double longitudeCord = (PacketProcessor.BitNumber(bytes) - two31) / 1000000.0;
        // Heel is offset by 2^15 in thousandths, so raw 37768 is 5.0. Orientation and pitch are
        // hundredths shifted by -180, so raw 18000 is 0.
        float heel = (((packet[18] << 8) | packet[19]) - two15) / 1000.0f;
        float speed = ((packet[20] << 8) | packet[21]) / 100.0f;
        float orientation = ((packet[22] << 8) | packet[23]) / 100.0f - 180.0f;
        float pitch = ((packet[24] << 8) | packet[25]) / 100.0f - 180.0f;
        byte sailId = packet[26];
        byte boatState = packet[27];
        float fc = 0.0f;
        float flypercent = 0.0f;
        if (packetVersion > 1) {
            fc = ((packet[28] << 8) | packet[29]) / 100.0f;
            // Three bytes in thousandths, so raw 500 is 0.5.
            flypercent = ((packet[30] << 16) | (packet[31] << 8) | (packet[32])) / 1000.0f;
        }
        float easting = 0, northing = 0;
        double Xp = 0, Yp = 0;
        int zone = 0;
        int zoneChar = 0;
        // Projects to UTM; subtracting the texture controller offsets below makes the result
        // relative to that origin.
        UTMConverter.latlon2utm(latitudeCord, longitudeCord, 361, ref zone, ref zoneChar, out Xp, out Yp);
        easting = (float)(Xp - race.texContr.offsetX);
        northing = (float)(Yp - race.texContr.offsetY);

        // PID is the packet ID stored by ProcessPacket. The last argument is 0 where the U5
        // decoder passes its decoded twa.
        race.AddBoatData(PID, PRID, time, easting, northing, heel, speed, orientation, pitch, sailId, boatState, processForward, false, fc, flypercent, 0.0f);
        return true;
    }
    protected override bool ProcessBuoyPacket(YachtRace race, byte[] packet, bool processForward) {
        // Needs 25 bytes: IDs and mark type at 4 to 8, time at 9 to 12, latitude and longitude at
        // 13 to 20, then orientation, repeat number and tide state.
        if (packet.Length < 25) {
            return false;
        }
        int packetType = packet[1];
        int PRID = ((packet[4] << 8) | packet[5]); // PRID
        int markID = ((packet[6] << 8) | packet[7]); // MarkID
        byte markType = packet[8];
        float time = ((packet[9] << 24) | (packet[10] << 16) | (packet[11] << 8) | packet[12]) / 100.0f;
        byte[] bytes = new byte[4];
        System.Array.Copy(packet, 13, bytes, 0, 4);
        double latitudeCord = (PacketProcessor.BitNumber(bytes) - two31) / 1000000.0;
        System.Array.Copy(packet, 17, bytes, 0, 4);
        double longitudeCord = (PacketProcessor.BitNumber(bytes) - two31) / 1000000.0;
        // Unlike boat orientation, mark orientation has no -180 shift, so raw 9000 is 90.
        float orientation = ((packet[21] << 8) | packet[22]) / 100.0f;
        int repeatNumber = packet[23];
        int tideState = packet[24];
        float easting = 0, northing = 0;

        double Xp = 0, Yp = 0;
        int zone = 0;
        int zoneChar = 0;
        UTMConverter.latlon2utm(latitudeCord, longitudeCord, 361, ref zone, ref zoneChar, out Xp, out Yp);
        easting = (float)(Xp - race.texContr.offsetX);
        northing = (float)(Yp - race.texContr.offsetY);
        race.AddBuoyData(PRID, markID, markType, easting, northing, time, orientation, repeatNumber, tideState);
        return true;
    }

    protected override bool ProcessCourseBoundaryPacket(YachtRace race, byte[] packet, bool processForward) {
        if (packet.Length < 9) {
            return false;
        }
        float time = ((packet[4] << 24) | (packet[5] << 16) | (packet[6] << 8) | packet[7]) / 100.0f;
        byte NodeCount = packet[8];
        // Each node takes 8 bytes after the 9-byte header, so 3 nodes need 33 bytes; a count of 0
        // passes an empty boundary.
        if (packet.Length < 9 + NodeCount * 8) {
            return false;
        }
        int nextIndex = 0;
        float easting = 0, northing = 0;
        double latitudeCord = 0;
        double longitudeCord = 0;
        Vector3[] loopCoords = new Vector3[NodeCount];
        byte[] bytes = new byte[4];
        for(int i = 0; i < NodeCount; i++) {
            nextIndex = i * 8; // 1 node = 8 bytes.
            System.Array.Copy(packet, 9 + nextIndex, bytes, 0, 4);
            latitudeCord = (PacketProcessor.BitNumber(bytes) - two31) / 1000000.0;
            System.Array.Copy(packet, 13 + nextIndex, bytes, 0, 4);
            longitudeCord = (PacketProcessor.BitNumber(bytes) - two31) / 1000000.0;
            
            double Xp = 0, Yp = 0;
            int zone = 0;
            int zoneChar = 0;
            UTMConverter.latlon2utm(latitudeCord, longitudeCord, 361, ref zone, ref zoneChar, out Xp, out Yp);
            easting = (float)(Xp - race.texContr.offsetX);
            northing = (float)(Yp - race.texContr.offsetY);
            // Boundary points lie on the ground plane, with easting as X and northing as Z.
            loopCoords[i] = new Vector3(easting, 0.0f, northing);
        }
        race.UpdateCourseBoundary(time, loopCoords);
        return true;

    }
}
