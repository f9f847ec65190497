/*
 * Supplies text entries 375 through 748 of StringTable, one public static accessor per entry. Each
 * accessor reads the slot in StringCache that matches its own number and returns it unless it is
 * null, in which case it returns what DecodeString gives for that number, a start value and a
 * count. StringCache and DecodeString are the only state the accessors share, and no accessor
 * calls another or depends on another being called first. The start values form one unbroken
 * chain: each equals the previous start plus the previous count, running from 8069 for entry 375
 * to 16013 plus 14, which is 16027, for entry 748.
 */
namespace App.Text
{
    internal partial class StringTable
    {
        /// <summary>
        /// Entry 375 opens this run, and 8069 is the lowest start value in it. The 7958 positions
        /// from 8069 up to 16027 are shared out among the 374 entries, so the counts of entries 375
        /// to 748 add up to exactly 7958.
        /// </summary>
        public static string GetCachedText375()
        {
            // The ?? operator evaluates DecodeString only when StringCache[375] is null. A
            // non-null slot is returned as it stands, and nothing is decoded. On a null slot the
            // call gets start 8069 and count 31, and 8069 plus 31 gives 8100, which is entry 376's
            // start. Whether the result is written back into the slot is up to DecodeString,
            // because this line stores nothing itself.
            return StringCache[375] ?? DecodeString(375, 8069, 31);
        }

        public static string GetCachedText376()
        {
            // This is the chain rule in action: 8100 is where entry 375 ended (8069 + 31), and
            // this entry's 45 carries the next start to 8145.
            return StringCache[376] ?? DecodeString(376, 8100, 45);
        }

        public static string GetCachedText377()
        {
            // The count of 4 covers starts 8145, 8146, 8147 and 8148, so entry 378 begins at 8149.
            return StringCache[377] ?? DecodeString(377, 8145, 4);
        }

        public static string GetCachedText378()
        {
            // 8149 + 13 = 8162, which is the start handed to entry 379 two methods down.
            return StringCache[378] ?? DecodeString(378, 8149, 13);
        }

        public static string GetCachedText379()
        {
            return StringCache[379] ?? DecodeString(379, 8162, 45);
        }

        public static string GetCachedText380()
        {
            return StringCache[380] ?? DecodeString(380, 8207, 35);
        }

        public static string GetCachedText381()
        {
            // A count of 3 moves the chain from 8242 to 8245, the start of entry 382.
            return StringCache[381] ?? DecodeString(381, 8242, 3);
        }

        public static string GetCachedText382()
        {
            return StringCache[382] ?? DecodeString(382, 8245, 20);
        }

        public static string GetCachedText383()
        {
            // 8265 is entry 382's start plus its count (8245 + 20). This entry's 13 leads to 8278
            // for entry 384.
            return StringCache[383] ?? DecodeString(383, 8265, 13);
        }

        public static string GetCachedText384()
        {
            return StringCache[384] ?? DecodeString(384, 8278, 22);
        }

        public static string GetCachedText385()
        {
            return StringCache[385] ?? DecodeString(385, 8300, 4);
        }

        public static string GetCachedText386()
        {
            // 8304 + 15 = 8319, so entry 387, the longest in this run, starts right after this
            // one.
            return StringCache[386] ?? DecodeString(386, 8304, 15);
        }

        public static string GetCachedText387()
        {
            // At 104, this is the largest count among entries 375 to 748. On a null slot,
            // DecodeString receives start 8319 and count 104, and the chain goes on at 8319 + 104
            // = 8423 for entry 388.
            return StringCache[387] ?? DecodeString(387, 8319, 104);
        }

        public static string GetCachedText388()
        {
            return StringCache[388] ?? DecodeString(388, 8423, 19);
        }

        public static string GetCachedText389()
        {
            return StringCache[389] ?? DecodeString(389, 8442, 45);
        }

        public static string GetCachedText390()
        {
            // Entries 389 and 390 both use a count of 45 and sit back to back: 8442 + 45 = 8487,
            // and 8487 + 45 = 8532.
            return StringCache[390] ?? DecodeString(390, 8487, 45);
        }

        public static string GetCachedText391()
        {
            // A count of 1 takes up the single start 8532. Entry 392 therefore begins at 8533.
            return StringCache[391] ?? DecodeString(391, 8532, 1);
        }

        public static string GetCachedText392()
        {
            // This is the second count of 1 in a row, covering 8533 only. Entry 393 then picks up
            // at 8534.
            return StringCache[392] ?? DecodeString(392, 8533, 1);
        }

        public static string GetCachedText393()
        {
            // 8534 + 52 = 8586. That is entry 394's start, so two single-count entries did not
            // upset the chain.
            return StringCache[393] ?? DecodeString(393, 8534, 52);
        }

        public static string GetCachedText394()
        {
            return StringCache[394] ?? DecodeString(394, 8586, 9);
        }

        public static string GetCachedText395()
        {
            return StringCache[395] ?? DecodeString(395, 8595, 8);
        }

        public static string GetCachedText396()
        {
            return StringCache[396] ?? DecodeString(396, 8603, 9);
        }

        public static string GetCachedText397()
        {
            return StringCache[397] ?? DecodeString(397, 8612, 19);
        }

        public static string GetCachedText398()
        {
            return StringCache[398] ?? DecodeString(398, 8631, 31);
        }

        public static string GetCachedText399()
        {
            // The count of 84 takes the chain from 8662 to 8746, and entry 400 opens exactly
            // there.
            return StringCache[399] ?? DecodeString(399, 8662, 84);
        }

        public static string GetCachedText400()
        {
            return StringCache[400] ?? DecodeString(400, 8746, 19);
        }

        public static string GetCachedText401()
        {
            return StringCache[401] ?? DecodeString(401, 8765, 6);
        }

        public static string GetCachedText402()
        {
            return StringCache[402] ?? DecodeString(402, 8771, 8);
        }

        public static string GetCachedText403()
        {
            return StringCache[403] ?? DecodeString(403, 8779, 12);
        }

        public static string GetCachedText404()
        {
            return StringCache[404] ?? DecodeString(404, 8791, 38);
        }

        public static string GetCachedText405()
        {
            return StringCache[405] ?? DecodeString(405, 8829, 14);
        }

        public static string GetCachedText406()
        {
            return StringCache[406] ?? DecodeString(406, 8843, 16);
        }

        public static string GetCachedText407()
        {
            return StringCache[407] ?? DecodeString(407, 8859, 6);
        }

        public static string GetCachedText408()
        {
            return StringCache[408] ?? DecodeString(408, 8865, 29);
        }

        public static string GetCachedText409()
        {
            return StringCache[409] ?? DecodeString(409, 8894, 26);
        }

        public static string GetCachedText410()
        {
            return StringCache[410] ?? DecodeString(410, 8920, 36);
        }

        public static string GetCachedText411()
        {
            return StringCache[411] ?? DecodeString(411, 8956, 14);
        }

        public static string GetCachedText412()
        {
            // Start 8970 with count 55 ends at 9025, the start of entry 413.
            return StringCache[412] ?? DecodeString(412, 8970, 55);
        }

        public static string GetCachedText413()
        {
            return StringCache[413] ?? DecodeString(413, 9025, 8);
        }

        public static string GetCachedText414()
        {
            return StringCache[414] ?? DecodeString(414, 9033, 11);
        }

        public static string GetCachedText415()
        {
            return StringCache[415] ?? DecodeString(415, 9044, 33);
        }

        public static string GetCachedText416()
        {
            return StringCache[416] ?? DecodeString(416, 9077, 34);
        }

        public static string GetCachedText417()
        {
            return StringCache[417] ?? DecodeString(417, 9111, 27);
        }

        public static string GetCachedText418()
        {
            return StringCache[418] ?? DecodeString(418, 9138, 24);
        }

        public static string GetCachedText419()
        {
            return StringCache[419] ?? DecodeString(419, 9162, 24);
        }

        public static string GetCachedText420()
        {
            return StringCache[420] ?? DecodeString(420, 9186, 31);
        }

        public static string GetCachedText421()
        {
            // 9217 + 4 = 9221, the start for entry 422.
            return StringCache[421] ?? DecodeString(421, 9217, 4);
        }

        public static string GetCachedText422()
        {
            return StringCache[422] ?? DecodeString(422, 9221, 45);
        }

        public static string GetCachedText423()
        {
            return StringCache[423] ?? DecodeString(423, 9266, 25);
        }

        public static string GetCachedText424()
        {
            return StringCache[424] ?? DecodeString(424, 9291, 29);
        }

        public static string GetCachedText425()
        {
            return StringCache[425] ?? DecodeString(425, 9320, 6);
        }

        public static string GetCachedText426()
        {
            return StringCache[426] ?? DecodeString(426, 9326, 13);
        }

        public static string GetCachedText427()
        {
            return StringCache[427] ?? DecodeString(427, 9339, 14);
        }

        public static string GetCachedText428()
        {
            return StringCache[428] ?? DecodeString(428, 9353, 7);
        }

        public static string GetCachedText429()
        {
            return StringCache[429] ?? DecodeString(429, 9360, 6);
        }

        public static string GetCachedText430()
        {
            return StringCache[430] ?? DecodeString(430, 9366, 21);
        }

        public static string GetCachedText431()
        {
            // Entries 431, 432 and 433 have small counts of 2, 3 and 5. Their starts step 9387,
            // 9389, 9392, and the chain reaches 9397 for entry 434.
            return StringCache[431] ?? DecodeString(431, 9387, 2);
        }

        public static string GetCachedText432()
        {
            // 9389 + 3 = 9392, which is entry 433's start.
            return StringCache[432] ?? DecodeString(432, 9389, 3);
        }

        public static string GetCachedText433()
        {
            // 9392 + 5 = 9397. Entry 434 begins there and takes 8 more, up to 9405.
            return StringCache[433] ?? DecodeString(433, 9392, 5);
        }

        public static string GetCachedText434()
        {
            return StringCache[434] ?? DecodeString(434, 9397, 8);
        }

        public static string GetCachedText435()
        {
            return StringCache[435] ?? DecodeString(435, 9405, 2);
        }

        public static string GetCachedText436()
        {
            return StringCache[436] ?? DecodeString(436, 9407, 17);
        }

        public static string GetCachedText437()
        {
            return StringCache[437] ?? DecodeString(437, 9424, 7);
        }

        public static string GetCachedText438()
        {
            return StringCache[438] ?? DecodeString(438, 9431, 8);
        }

        public static string GetCachedText439()
        {
            return StringCache[439] ?? DecodeString(439, 9439, 8);
        }

        public static string GetCachedText440()
        {
            return StringCache[440] ?? DecodeString(440, 9447, 10);
        }

        public static string GetCachedText441()
        {
            return StringCache[441] ?? DecodeString(441, 9457, 16);
        }

        public static string GetCachedText442()
        {
            // 9473 + 7 = 9480, the start of entry 443.
            return StringCache[442] ?? DecodeString(442, 9473, 7);
        }

        public static string GetCachedText443()
        {
            return StringCache[443] ?? DecodeString(443, 9480, 36);
        }

        public static string GetCachedText444()
        {
            return StringCache[444] ?? DecodeString(444, 9516, 31);
        }

        public static string GetCachedText445()
        {
            return StringCache[445] ?? DecodeString(445, 9547, 9);
        }

        public static string GetCachedText446()
        {
            return StringCache[446] ?? DecodeString(446, 9556, 18);
        }

        public static string GetCachedText447()
        {
            return StringCache[447] ?? DecodeString(447, 9574, 27);
        }

        public static string GetCachedText448()
        {
            // A count of 72 from 9601 ends at 9673, which is entry 449's start.
            return StringCache[448] ?? DecodeString(448, 9601, 72);
        }

        public static string GetCachedText449()
        {
            return StringCache[449] ?? DecodeString(449, 9673, 19);
        }

        public static string GetCachedText450()
        {
            return StringCache[450] ?? DecodeString(450, 9692, 28);
        }

        public static string GetCachedText451()
        {
            return StringCache[451] ?? DecodeString(451, 9720, 11);
        }

        public static string GetCachedText452()
        {
            return StringCache[452] ?? DecodeString(452, 9731, 4);
        }

        public static string GetCachedText453()
        {
            return StringCache[453] ?? DecodeString(453, 9735, 2);
        }

        public static string GetCachedText454()
        {
            return StringCache[454] ?? DecodeString(454, 9737, 13);
        }

        public static string GetCachedText455()
        {
            return StringCache[455] ?? DecodeString(455, 9750, 3);
        }

        public static string GetCachedText456()
        {
            return StringCache[456] ?? DecodeString(456, 9753, 10);
        }

        public static string GetCachedText457()
        {
            return StringCache[457] ?? DecodeString(457, 9763, 10);
        }

        public static string GetCachedText458()
        {
            return StringCache[458] ?? DecodeString(458, 9773, 14);
        }

        public static string GetCachedText459()
        {
            return StringCache[459] ?? DecodeString(459, 9787, 2);
        }

        public static string GetCachedText460()
        {
            return StringCache[460] ?? DecodeString(460, 9789, 9);
        }

        public static string GetCachedText461()
        {
            return StringCache[461] ?? DecodeString(461, 9798, 2);
        }

        public static string GetCachedText462()
        {
            return StringCache[462] ?? DecodeString(462, 9800, 2);
        }

        public static string GetCachedText463()
        {
            return StringCache[463] ?? DecodeString(463, 9802, 8);
        }

        public static string GetCachedText464()
        {
            return StringCache[464] ?? DecodeString(464, 9810, 14);
        }

        public static string GetCachedText465()
        {
            return StringCache[465] ?? DecodeString(465, 9824, 11);
        }

        public static string GetCachedText466()
        {
            return StringCache[466] ?? DecodeString(466, 9835, 8);
        }

        public static string GetCachedText467()
        {
            return StringCache[467] ?? DecodeString(467, 9843, 6);
        }

        public static string GetCachedText468()
        {
            return StringCache[468] ?? DecodeString(468, 9849, 9);
        }

        public static string GetCachedText469()
        {
            return StringCache[469] ?? DecodeString(469, 9858, 4);
        }

        public static string GetCachedText470()
        {
            return StringCache[470] ?? DecodeString(470, 9862, 18);
        }

        public static string GetCachedText471()
        {
            return StringCache[471] ?? DecodeString(471, 9880, 4);
        }

        public static string GetCachedText472()
        {
            return StringCache[472] ?? DecodeString(472, 9884, 20);
        }

        public static string GetCachedText473()
        {
            return StringCache[473] ?? DecodeString(473, 9904, 12);
        }

        public static string GetCachedText474()
        {
            return StringCache[474] ?? DecodeString(474, 9916, 15);
        }

        public static string GetCachedText475()
        {
            return StringCache[475] ?? DecodeString(475, 9931, 22);
        }

        public static string GetCachedText476()
        {
            return StringCache[476] ?? DecodeString(476, 9953, 23);
        }

        public static string GetCachedText477()
        {
            // 9976 + 24 = 10000, so this entry ends exactly where entry 478 begins. From here on
            // the starts have five digits, and they follow the same chain.
            return StringCache[477] ?? DecodeString(477, 9976, 24);
        }

        public static string GetCachedText478()
        {
            // Start 10000 with count 25 reaches 10025, the start of entry 479.
            return StringCache[478] ?? DecodeString(478, 10000, 25);
        }

        public static string GetCachedText479()
        {
            return StringCache[479] ?? DecodeString(479, 10025, 25);
        }

        public static string GetCachedText480()
        {
            return StringCache[480] ?? DecodeString(480, 10050, 17);
        }

        public static string GetCachedText481()
        {
            return StringCache[481] ?? DecodeString(481, 10067, 18);
        }

        public static string GetCachedText482()
        {
            return StringCache[482] ?? DecodeString(482, 10085, 18);
        }

        public static string GetCachedText483()
        {
            return StringCache[483] ?? DecodeString(483, 10103, 18);
        }

        public static string GetCachedText484()
        {
            return StringCache[484] ?? DecodeString(484, 10121, 2);
        }

        public static string GetCachedText485()
        {
            return StringCache[485] ?? DecodeString(485, 10123, 13);
        }

        public static string GetCachedText486()
        {
            return StringCache[486] ?? DecodeString(486, 10136, 32);
        }

        public static string GetCachedText487()
        {
            return StringCache[487] ?? DecodeString(487, 10168, 8);
        }

        public static string GetCachedText488()
        {
            return StringCache[488] ?? DecodeString(488, 10176, 18);
        }

        public static string GetCachedText489()
        {
            return StringCache[489] ?? DecodeString(489, 10194, 11);
        }

        public static string GetCachedText490()
        {
            return StringCache[490] ?? DecodeString(490, 10205, 10);
        }

        public static string GetCachedText491()
        {
            return StringCache[491] ?? DecodeString(491, 10215, 39);
        }

        public static string GetCachedText492()
        {
            return StringCache[492] ?? DecodeString(492, 10254, 20);
        }

        public static string GetCachedText493()
        {
            return StringCache[493] ?? DecodeString(493, 10274, 15);
        }

        public static string GetCachedText494()
        {
            return StringCache[494] ?? DecodeString(494, 10289, 35);
        }

        public static string GetCachedText495()
        {
            return StringCache[495] ?? DecodeString(495, 10324, 18);
        }

        public static string GetCachedText496()
        {
            return StringCache[496] ?? DecodeString(496, 10342, 11);
        }

        public static string GetCachedText497()
        {
            return StringCache[497] ?? DecodeString(497, 10353, 10);
        }

        public static string GetCachedText498()
        {
            return StringCache[498] ?? DecodeString(498, 10363, 12);
        }

        public static string GetCachedText499()
        {
            return StringCache[499] ?? DecodeString(499, 10375, 12);
        }

        public static string GetCachedText500()
        {
            // The count of 1 takes only 10387, and entry 501 begins at 10388.
            return StringCache[500] ?? DecodeString(500, 10387, 1);
        }

        public static string GetCachedText501()
        {
            return StringCache[501] ?? DecodeString(501, 10388, 31);
        }

        public static string GetCachedText502()
        {
            return StringCache[502] ?? DecodeString(502, 10419, 18);
        }

        public static string GetCachedText503()
        {
            return StringCache[503] ?? DecodeString(503, 10437, 27);
        }

        public static string GetCachedText504()
        {
            return StringCache[504] ?? DecodeString(504, 10464, 7);
        }

        public static string GetCachedText505()
        {
            return StringCache[505] ?? DecodeString(505, 10471, 45);
        }

        public static string GetCachedText506()
        {
            return StringCache[506] ?? DecodeString(506, 10516, 29);
        }

        public static string GetCachedText507()
        {
            return StringCache[507] ?? DecodeString(507, 10545, 20);
        }

        public static string GetCachedText508()
        {
            return StringCache[508] ?? DecodeString(508, 10565, 14);
        }

        public static string GetCachedText509()
        {
            return StringCache[509] ?? DecodeString(509, 10579, 42);
        }

        public static string GetCachedText510()
        {
            return StringCache[510] ?? DecodeString(510, 10621, 13);
        }

        public static string GetCachedText511()
        {
            return StringCache[511] ?? DecodeString(511, 10634, 17);
        }

        public static string GetCachedText512()
        {
            // 10651 + 72 = 10723, the start passed by entry 513.
            return StringCache[512] ?? DecodeString(512, 10651, 72);
        }

        public static string GetCachedText513()
        {
            return StringCache[513] ?? DecodeString(513, 10723, 7);
        }

        public static string GetCachedText514()
        {
            return StringCache[514] ?? DecodeString(514, 10730, 10);
        }

        public static string GetCachedText515()
        {
            return StringCache[515] ?? DecodeString(515, 10740, 16);
        }

        public static string GetCachedText516()
        {
            return StringCache[516] ?? DecodeString(516, 10756, 22);
        }

        public static string GetCachedText517()
        {
            return StringCache[517] ?? DecodeString(517, 10778, 35);
        }

        public static string GetCachedText518()
        {
            return StringCache[518] ?? DecodeString(518, 10813, 20);
        }

        public static string GetCachedText519()
        {
            return StringCache[519] ?? DecodeString(519, 10833, 14);
        }

        public static string GetCachedText520()
        {
            return StringCache[520] ?? DecodeString(520, 10847, 60);
        }

        public static string GetCachedText521()
        {
            return StringCache[521] ?? DecodeString(521, 10907, 5);
        }

        public static string GetCachedText522()
        {
            return StringCache[522] ?? DecodeString(522, 10912, 10);
        }

        public static string GetCachedText523()
        {
            return StringCache[523] ?? DecodeString(523, 10922, 2);
        }

        public static string GetCachedText524()
        {
            return StringCache[524] ?? DecodeString(524, 10924, 9);
        }

        public static string GetCachedText525()
        {
            // The count of 68 from 10933 lands on 11001, which entry 526 uses as its start.
            return StringCache[525] ?? DecodeString(525, 10933, 68);
        }

        public static string GetCachedText526()
        {
            // Entries 526 and 527 share a count of 57: 11001 + 57 = 11058, and 11058 + 57 = 11115
            // for entry 528.
            return StringCache[526] ?? DecodeString(526, 11001, 57);
        }

        public static string GetCachedText527()
        {
            // A null slot here means DecodeString(527, 11058, 57). The chain then moves on to
            // 11115.
            return StringCache[527] ?? DecodeString(527, 11058, 57);
        }

        public static string GetCachedText528()
        {
            return StringCache[528] ?? DecodeString(528, 11115, 10);
        }

        public static string GetCachedText529()
        {
            // 11125 + 55 = 11180, the start of entry 530.
            return StringCache[529] ?? DecodeString(529, 11125, 55);
        }

        public static string GetCachedText530()
        {
            return StringCache[530] ?? DecodeString(530, 11180, 14);
        }

        public static string GetCachedText531()
        {
            return StringCache[531] ?? DecodeString(531, 11194, 6);
        }

        public static string GetCachedText532()
        {
            return StringCache[532] ?? DecodeString(532, 11200, 9);
        }

        public static string GetCachedText533()
        {
            return StringCache[533] ?? DecodeString(533, 11209, 6);
        }

        public static string GetCachedText534()
        {
            return StringCache[534] ?? DecodeString(534, 11215, 5);
        }

        public static string GetCachedText535()
        {
            return StringCache[535] ?? DecodeString(535, 11220, 6);
        }

        public static string GetCachedText536()
        {
            return StringCache[536] ?? DecodeString(536, 11226, 3);
        }

        public static string GetCachedText537()
        {
            return StringCache[537] ?? DecodeString(537, 11229, 7);
        }

        public static string GetCachedText538()
        {
            // Entries 538 through 541 each have a count of 1, so their starts go up by one each
            // time: 11236, 11237, 11238, 11239.
            return StringCache[538] ?? DecodeString(538, 11236, 1);
        }

        public static string GetCachedText539()
        {
            // 11237 is 11236 + 1, the single position entry 538 took. This entry takes one more.
            return StringCache[539] ?? DecodeString(539, 11237, 1);
        }

        public static string GetCachedText540()
        {
            // This is the third count of 1 in a row, at start 11238.
            return StringCache[540] ?? DecodeString(540, 11238, 1);
        }

        public static string GetCachedText541()
        {
            // The last of four single-count entries sits at 11239. Entry 542 therefore starts at
            // 11240.
            return StringCache[541] ?? DecodeString(541, 11239, 1);
        }

        public static string GetCachedText542()
        {
            // The count of 2 moves from 11240 to 11242. Entry 543 repeats the count, and entry 544
            // starts at 11244.
            return StringCache[542] ?? DecodeString(542, 11240, 2);
        }

        public static string GetCachedText543()
        {
            return StringCache[543] ?? DecodeString(543, 11242, 2);
        }

        public static string GetCachedText544()
        {
            return StringCache[544] ?? DecodeString(544, 11244, 3);
        }

        public static string GetCachedText545()
        {
            return StringCache[545] ?? DecodeString(545, 11247, 4);
        }

        public static string GetCachedText546()
        {
            // The count of 1 at 11251 hands 11252 to entry 547. That entry's 48 then reaches
            // 11300.
            return StringCache[546] ?? DecodeString(546, 11251, 1);
        }

        public static string GetCachedText547()
        {
            // 11252 + 48 = 11300, the start of entry 548.
            return StringCache[547] ?? DecodeString(547, 11252, 48);
        }

        public static string GetCachedText548()
        {
            return StringCache[548] ?? DecodeString(548, 11300, 2);
        }

        public static string GetCachedText549()
        {
            return StringCache[549] ?? DecodeString(549, 11302, 3);
        }

        public static string GetCachedText550()
        {
            return StringCache[550] ?? DecodeString(550, 11305, 3);
        }

        public static string GetCachedText551()
        {
            return StringCache[551] ?? DecodeString(551, 11308, 7);
        }

        public static string GetCachedText552()
        {
            return StringCache[552] ?? DecodeString(552, 11315, 3);
        }

        public static string GetCachedText553()
        {
            // The count of 1 at 11318 leaves 11319 for entry 554.
            return StringCache[553] ?? DecodeString(553, 11318, 1);
        }

        public static string GetCachedText554()
        {
            return StringCache[554] ?? DecodeString(554, 11319, 19);
        }

        public static string GetCachedText555()
        {
            return StringCache[555] ?? DecodeString(555, 11338, 33);
        }

        public static string GetCachedText556()
        {
            // Entries 556 and 557 both have a count of 55: 11371 + 55 = 11426, and 11426 + 55 =
            // 11481.
            return StringCache[556] ?? DecodeString(556, 11371, 55);
        }

        public static string GetCachedText557()
        {
            // On a null slot this calls DecodeString(557, 11426, 55). 11481 follows for entry 558.
            return StringCache[557] ?? DecodeString(557, 11426, 55);
        }

        public static string GetCachedText558()
        {
            return StringCache[558] ?? DecodeString(558, 11481, 17);
        }

        public static string GetCachedText559()
        {
            return StringCache[559] ?? DecodeString(559, 11498, 13);
        }

        public static string GetCachedText560()
        {
            return StringCache[560] ?? DecodeString(560, 11511, 24);
        }

        public static string GetCachedText561()
        {
            return StringCache[561] ?? DecodeString(561, 11535, 41);
        }

        public static string GetCachedText562()
        {
            return StringCache[562] ?? DecodeString(562, 11576, 38);
        }

        public static string GetCachedText563()
        {
            return StringCache[563] ?? DecodeString(563, 11614, 47);
        }

        public static string GetCachedText564()
        {
            return StringCache[564] ?? DecodeString(564, 11661, 14);
        }

        public static string GetCachedText565()
        {
            return StringCache[565] ?? DecodeString(565, 11675, 14);
        }

        public static string GetCachedText566()
        {
            // 11689 + 58 = 11747, which is entry 567's start.
            return StringCache[566] ?? DecodeString(566, 11689, 58);
        }

        public static string GetCachedText567()
        {
            // The count of 67 from 11747 ends at 11814, the start used by entry 568.
            return StringCache[567] ?? DecodeString(567, 11747, 67);
        }

        public static string GetCachedText568()
        {
            return StringCache[568] ?? DecodeString(568, 11814, 40);
        }

        public static string GetCachedText569()
        {
            return StringCache[569] ?? DecodeString(569, 11854, 4);
        }

        public static string GetCachedText570()
        {
            return StringCache[570] ?? DecodeString(570, 11858, 40);
        }

        public static string GetCachedText571()
        {
            return StringCache[571] ?? DecodeString(571, 11898, 26);
        }

        public static string GetCachedText572()
        {
            return StringCache[572] ?? DecodeString(572, 11924, 5);
        }

        public static string GetCachedText573()
        {
            return StringCache[573] ?? DecodeString(573, 11929, 8);
        }

        public static string GetCachedText574()
        {
            return StringCache[574] ?? DecodeString(574, 11937, 27);
        }

        public static string GetCachedText575()
        {
            return StringCache[575] ?? DecodeString(575, 11964, 10);
        }

        public static string GetCachedText576()
        {
            return StringCache[576] ?? DecodeString(576, 11974, 20);
        }

        public static string GetCachedText577()
        {
            return StringCache[577] ?? DecodeString(577, 11994, 41);
        }

        public static string GetCachedText578()
        {
            return StringCache[578] ?? DecodeString(578, 12035, 25);
        }

        public static string GetCachedText579()
        {
            return StringCache[579] ?? DecodeString(579, 12060, 12);
        }

        public static string GetCachedText580()
        {
            return StringCache[580] ?? DecodeString(580, 12072, 52);
        }

        public static string GetCachedText581()
        {
            return StringCache[581] ?? DecodeString(581, 12124, 20);
        }

        public static string GetCachedText582()
        {
            return StringCache[582] ?? DecodeString(582, 12144, 36);
        }

        public static string GetCachedText583()
        {
            return StringCache[583] ?? DecodeString(583, 12180, 13);
        }

        public static string GetCachedText584()
        {
            return StringCache[584] ?? DecodeString(584, 12193, 42);
        }

        public static string GetCachedText585()
        {
            return StringCache[585] ?? DecodeString(585, 12235, 9);
        }

        public static string GetCachedText586()
        {
            return StringCache[586] ?? DecodeString(586, 12244, 23);
        }

        public static string GetCachedText587()
        {
            return StringCache[587] ?? DecodeString(587, 12267, 23);
        }

        public static string GetCachedText588()
        {
            return StringCache[588] ?? DecodeString(588, 12290, 6);
        }

        public static string GetCachedText589()
        {
            return StringCache[589] ?? DecodeString(589, 12296, 29);
        }

        public static string GetCachedText590()
        {
            return StringCache[590] ?? DecodeString(590, 12325, 12);
        }

        public static string GetCachedText591()
        {
            return StringCache[591] ?? DecodeString(591, 12337, 4);
        }

        public static string GetCachedText592()
        {
            return StringCache[592] ?? DecodeString(592, 12341, 38);
        }

        public static string GetCachedText593()
        {
            return StringCache[593] ?? DecodeString(593, 12379, 20);
        }

        public static string GetCachedText594()
        {
            return StringCache[594] ?? DecodeString(594, 12399, 3);
        }

        public static string GetCachedText595()
        {
            return StringCache[595] ?? DecodeString(595, 12402, 19);
        }

        public static string GetCachedText596()
        {
            // 12421 + 67 = 12488, the start of entry 597.
            return StringCache[596] ?? DecodeString(596, 12421, 67);
        }

        public static string GetCachedText597()
        {
            return StringCache[597] ?? DecodeString(597, 12488, 22);
        }

        public static string GetCachedText598()
        {
            return StringCache[598] ?? DecodeString(598, 12510, 37);
        }

        public static string GetCachedText599()
        {
            return StringCache[599] ?? DecodeString(599, 12547, 24);
        }

        public static string GetCachedText600()
        {
            return StringCache[600] ?? DecodeString(600, 12571, 16);
        }

        public static string GetCachedText601()
        {
            return StringCache[601] ?? DecodeString(601, 12587, 24);
        }

        public static string GetCachedText602()
        {
            return StringCache[602] ?? DecodeString(602, 12611, 36);
        }

        public static string GetCachedText603()
        {
            return StringCache[603] ?? DecodeString(603, 12647, 18);
        }

        public static string GetCachedText604()
        {
            return StringCache[604] ?? DecodeString(604, 12665, 32);
        }

        public static string GetCachedText605()
        {
            return StringCache[605] ?? DecodeString(605, 12697, 13);
        }

        public static string GetCachedText606()
        {
            return StringCache[606] ?? DecodeString(606, 12710, 18);
        }

        public static string GetCachedText607()
        {
            return StringCache[607] ?? DecodeString(607, 12728, 14);
        }

        public static string GetCachedText608()
        {
            return StringCache[608] ?? DecodeString(608, 12742, 46);
        }

        public static string GetCachedText609()
        {
            return StringCache[609] ?? DecodeString(609, 12788, 40);
        }

        public static string GetCachedText610()
        {
            return StringCache[610] ?? DecodeString(610, 12828, 17);
        }

        public static string GetCachedText611()
        {
            return StringCache[611] ?? DecodeString(611, 12845, 58);
        }

        public static string GetCachedText612()
        {
            return StringCache[612] ?? DecodeString(612, 12903, 20);
        }

        public static string GetCachedText613()
        {
            return StringCache[613] ?? DecodeString(613, 12923, 16);
        }

        public static string GetCachedText614()
        {
            return StringCache[614] ?? DecodeString(614, 12939, 19);
        }

        public static string GetCachedText615()
        {
            return StringCache[615] ?? DecodeString(615, 12958, 26);
        }

        public static string GetCachedText616()
        {
            return StringCache[616] ?? DecodeString(616, 12984, 17);
        }

        public static string GetCachedText617()
        {
            // Entries 617 and 618 have a count of 47 each: 13001 to 13048, then 13048 to 13095.
            return StringCache[617] ?? DecodeString(617, 13001, 47);
        }

        public static string GetCachedText618()
        {
            // 13048 + 47 = 13095, where entry 619 and its count of 56 begin.
            return StringCache[618] ?? DecodeString(618, 13048, 47);
        }

        public static string GetCachedText619()
        {
            // 13095 + 56 = 13151, so entry 620 starts at 13151.
            return StringCache[619] ?? DecodeString(619, 13095, 56);
        }

        public static string GetCachedText620()
        {
            return StringCache[620] ?? DecodeString(620, 13151, 7);
        }

        public static string GetCachedText621()
        {
            return StringCache[621] ?? DecodeString(621, 13158, 10);
        }

        public static string GetCachedText622()
        {
            // The count of 69 takes the chain from 13168 to 13237 for entry 623.
            return StringCache[622] ?? DecodeString(622, 13168, 69);
        }

        public static string GetCachedText623()
        {
            return StringCache[623] ?? DecodeString(623, 13237, 26);
        }

        public static string GetCachedText624()
        {
            return StringCache[624] ?? DecodeString(624, 13263, 17);
        }

        public static string GetCachedText625()
        {
            return StringCache[625] ?? DecodeString(625, 13280, 26);
        }

        public static string GetCachedText626()
        {
            return StringCache[626] ?? DecodeString(626, 13306, 22);
        }

        public static string GetCachedText627()
        {
            return StringCache[627] ?? DecodeString(627, 13328, 22);
        }

        public static string GetCachedText628()
        {
            return StringCache[628] ?? DecodeString(628, 13350, 28);
        }

        public static string GetCachedText629()
        {
            return StringCache[629] ?? DecodeString(629, 13378, 8);
        }

        public static string GetCachedText630()
        {
            return StringCache[630] ?? DecodeString(630, 13386, 2);
        }

        public static string GetCachedText631()
        {
            // Entries 631, 632 and 633 each have a count of 17, so their starts climb 13388,
            // 13405, 13422, and entry 634 begins at 13439.
            return StringCache[631] ?? DecodeString(631, 13388, 17);
        }

        public static string GetCachedText632()
        {
            // 13388 + 17 = 13405, the start here.
            return StringCache[632] ?? DecodeString(632, 13405, 17);
        }

        public static string GetCachedText633()
        {
            // 13422 + 17 = 13439, the start of entry 634.
            return StringCache[633] ?? DecodeString(633, 13422, 17);
        }

        public static string GetCachedText634()
        {
            return StringCache[634] ?? DecodeString(634, 13439, 16);
        }

        public static string GetCachedText635()
        {
            return StringCache[635] ?? DecodeString(635, 13455, 14);
        }

        public static string GetCachedText636()
        {
            return StringCache[636] ?? DecodeString(636, 13469, 11);
        }

        public static string GetCachedText637()
        {
            return StringCache[637] ?? DecodeString(637, 13480, 16);
        }

        public static string GetCachedText638()
        {
            return StringCache[638] ?? DecodeString(638, 13496, 5);
        }

        public static string GetCachedText639()
        {
            return StringCache[639] ?? DecodeString(639, 13501, 6);
        }

        public static string GetCachedText640()
        {
            return StringCache[640] ?? DecodeString(640, 13507, 26);
        }

        public static string GetCachedText641()
        {
            return StringCache[641] ?? DecodeString(641, 13533, 35);
        }

        public static string GetCachedText642()
        {
            return StringCache[642] ?? DecodeString(642, 13568, 20);
        }

        public static string GetCachedText643()
        {
            return StringCache[643] ?? DecodeString(643, 13588, 9);
        }

        public static string GetCachedText644()
        {
            return StringCache[644] ?? DecodeString(644, 13597, 7);
        }

        public static string GetCachedText645()
        {
            return StringCache[645] ?? DecodeString(645, 13604, 8);
        }

        public static string GetCachedText646()
        {
            return StringCache[646] ?? DecodeString(646, 13612, 12);
        }

        public static string GetCachedText647()
        {
            return StringCache[647] ?? DecodeString(647, 13624, 9);
        }

        public static string GetCachedText648()
        {
            return StringCache[648] ?? DecodeString(648, 13633, 38);
        }

        public static string GetCachedText649()
        {
            return StringCache[649] ?? DecodeString(649, 13671, 18);
        }

        public static string GetCachedText650()
        {
            return StringCache[650] ?? DecodeString(650, 13689, 4);
        }

        public static string GetCachedText651()
        {
            // The count of 1 at 13693 leaves 13694 as entry 652's start.
            return StringCache[651] ?? DecodeString(651, 13693, 1);
        }

        public static string GetCachedText652()
        {
            return StringCache[652] ?? DecodeString(652, 13694, 10);
        }

        public static string GetCachedText653()
        {
            return StringCache[653] ?? DecodeString(653, 13704, 7);
        }

        public static string GetCachedText654()
        {
            return StringCache[654] ?? DecodeString(654, 13711, 2);
        }

        public static string GetCachedText655()
        {
            return StringCache[655] ?? DecodeString(655, 13713, 48);
        }

        public static string GetCachedText656()
        {
            // Entries 656, 657 and 658 each have a count of 56. Their starts go 13761, 13817,
            // 13873, and entry 659 begins at 13929.
            return StringCache[656] ?? DecodeString(656, 13761, 56);
        }

        public static string GetCachedText657()
        {
            // 13761 + 56 = 13817. That value is both the second argument here and the end of entry
            // 656.
            return StringCache[657] ?? DecodeString(657, 13817, 56);
        }

        public static string GetCachedText658()
        {
            // 13873 + 56 = 13929, the start of entry 659.
            return StringCache[658] ?? DecodeString(658, 13873, 56);
        }

        public static string GetCachedText659()
        {
            return StringCache[659] ?? DecodeString(659, 13929, 15);
        }

        public static string GetCachedText660()
        {
            // The count of 69 from 13944 ends at 14013, which is entry 661's start.
            return StringCache[660] ?? DecodeString(660, 13944, 69);
        }

        public static string GetCachedText661()
        {
            return StringCache[661] ?? DecodeString(661, 14013, 4);
        }

        public static string GetCachedText662()
        {
            return StringCache[662] ?? DecodeString(662, 14017, 12);
        }

        public static string GetCachedText663()
        {
            return StringCache[663] ?? DecodeString(663, 14029, 11);
        }

        public static string GetCachedText664()
        {
            return StringCache[664] ?? DecodeString(664, 14040, 56);
        }

        public static string GetCachedText665()
        {
            return StringCache[665] ?? DecodeString(665, 14096, 30);
        }

        public static string GetCachedText666()
        {
            return StringCache[666] ?? DecodeString(666, 14126, 41);
        }

        public static string GetCachedText667()
        {
            return StringCache[667] ?? DecodeString(667, 14167, 17);
        }

        public static string GetCachedText668()
        {
            return StringCache[668] ?? DecodeString(668, 14184, 34);
        }

        public static string GetCachedText669()
        {
            return StringCache[669] ?? DecodeString(669, 14218, 10);
        }

        public static string GetCachedText670()
        {
            return StringCache[670] ?? DecodeString(670, 14228, 49);
        }

        public static string GetCachedText671()
        {
            return StringCache[671] ?? DecodeString(671, 14277, 15);
        }

        public static string GetCachedText672()
        {
            return StringCache[672] ?? DecodeString(672, 14292, 15);
        }

        public static string GetCachedText673()
        {
            return StringCache[673] ?? DecodeString(673, 14307, 19);
        }

        public static string GetCachedText674()
        {
            return StringCache[674] ?? DecodeString(674, 14326, 23);
        }

        public static string GetCachedText675()
        {
            return StringCache[675] ?? DecodeString(675, 14349, 15);
        }

        public static string GetCachedText676()
        {
            return StringCache[676] ?? DecodeString(676, 14364, 12);
        }

        public static string GetCachedText677()
        {
            return StringCache[677] ?? DecodeString(677, 14376, 23);
        }

        public static string GetCachedText678()
        {
            return StringCache[678] ?? DecodeString(678, 14399, 33);
        }

        public static string GetCachedText679()
        {
            return StringCache[679] ?? DecodeString(679, 14432, 10);
        }

        public static string GetCachedText680()
        {
            return StringCache[680] ?? DecodeString(680, 14442, 4);
        }

        public static string GetCachedText681()
        {
            return StringCache[681] ?? DecodeString(681, 14446, 37);
        }

        public static string GetCachedText682()
        {
            return StringCache[682] ?? DecodeString(682, 14483, 5);
        }

        public static string GetCachedText683()
        {
            return StringCache[683] ?? DecodeString(683, 14488, 33);
        }

        public static string GetCachedText684()
        {
            return StringCache[684] ?? DecodeString(684, 14521, 13);
        }

        public static string GetCachedText685()
        {
            return StringCache[685] ?? DecodeString(685, 14534, 15);
        }

        public static string GetCachedText686()
        {
            return StringCache[686] ?? DecodeString(686, 14549, 6);
        }

        public static string GetCachedText687()
        {
            return StringCache[687] ?? DecodeString(687, 14555, 12);
        }

        public static string GetCachedText688()
        {
            return StringCache[688] ?? DecodeString(688, 14567, 46);
        }

        public static string GetCachedText689()
        {
            return StringCache[689] ?? DecodeString(689, 14613, 31);
        }

        public static string GetCachedText690()
        {
            return StringCache[690] ?? DecodeString(690, 14644, 13);
        }

        public static string GetCachedText691()
        {
            return StringCache[691] ?? DecodeString(691, 14657, 69);
        }

        public static string GetCachedText692()
        {
            return StringCache[692] ?? DecodeString(692, 14726, 26);
        }

        public static string GetCachedText693()
        {
            return StringCache[693] ?? DecodeString(693, 14752, 23);
        }

        public static string GetCachedText694()
        {
            return StringCache[694] ?? DecodeString(694, 14775, 30);
        }

        public static string GetCachedText695()
        {
            return StringCache[695] ?? DecodeString(695, 14805, 15);
        }

        public static string GetCachedText696()
        {
            return StringCache[696] ?? DecodeString(696, 14820, 13);
        }

        public static string GetCachedText697()
        {
            return StringCache[697] ?? DecodeString(697, 14833, 44);
        }

        public static string GetCachedText698()
        {
            return StringCache[698] ?? DecodeString(698, 14877, 10);
        }

        public static string GetCachedText699()
        {
            return StringCache[699] ?? DecodeString(699, 14887, 13);
        }

        public static string GetCachedText700()
        {
            return StringCache[700] ?? DecodeString(700, 14900, 7);
        }

        public static string GetCachedText701()
        {
            return StringCache[701] ?? DecodeString(701, 14907, 32);
        }

        public static string GetCachedText702()
        {
            return StringCache[702] ?? DecodeString(702, 14939, 4);
        }

        public static string GetCachedText703()
        {
            return StringCache[703] ?? DecodeString(703, 14943, 16);
        }

        public static string GetCachedText704()
        {
            return StringCache[704] ?? DecodeString(704, 14959, 18);
        }

        public static string GetCachedText705()
        {
            // 14977 + 81 = 15058, the start passed by entry 706.
            return StringCache[705] ?? DecodeString(705, 14977, 81);
        }

        public static string GetCachedText706()
        {
            return StringCache[706] ?? DecodeString(706, 15058, 8);
        }

        public static string GetCachedText707()
        {
            return StringCache[707] ?? DecodeString(707, 15066, 16);
        }

        public static string GetCachedText708()
        {
            return StringCache[708] ?? DecodeString(708, 15082, 15);
        }

        public static string GetCachedText709()
        {
            return StringCache[709] ?? DecodeString(709, 15097, 44);
        }

        public static string GetCachedText710()
        {
            return StringCache[710] ?? DecodeString(710, 15141, 12);
        }

        public static string GetCachedText711()
        {
            return StringCache[711] ?? DecodeString(711, 15153, 20);
        }

        public static string GetCachedText712()
        {
            return StringCache[712] ?? DecodeString(712, 15173, 2);
        }

        public static string GetCachedText713()
        {
            return StringCache[713] ?? DecodeString(713, 15175, 18);
        }

        public static string GetCachedText714()
        {
            return StringCache[714] ?? DecodeString(714, 15193, 19);
        }

        public static string GetCachedText715()
        {
            return StringCache[715] ?? DecodeString(715, 15212, 7);
        }

        public static string GetCachedText716()
        {
            return StringCache[716] ?? DecodeString(716, 15219, 32);
        }

        public static string GetCachedText717()
        {
            return StringCache[717] ?? DecodeString(717, 15251, 67);
        }

        public static string GetCachedText718()
        {
            return StringCache[718] ?? DecodeString(718, 15318, 42);
        }

        public static string GetCachedText719()
        {
            // A count of 88 is the second largest in this run, after 104 for entry 387. 15360 + 88
            // = 15448 for entry 720.
            return StringCache[719] ?? DecodeString(719, 15360, 88);
        }

        public static string GetCachedText720()
        {
            return StringCache[720] ?? DecodeString(720, 15448, 23);
        }

        public static string GetCachedText721()
        {
            return StringCache[721] ?? DecodeString(721, 15471, 18);
        }

        public static string GetCachedText722()
        {
            return StringCache[722] ?? DecodeString(722, 15489, 18);
        }

        public static string GetCachedText723()
        {
            return StringCache[723] ?? DecodeString(723, 15507, 19);
        }

        public static string GetCachedText724()
        {
            return StringCache[724] ?? DecodeString(724, 15526, 44);
        }

        public static string GetCachedText725()
        {
            return StringCache[725] ?? DecodeString(725, 15570, 20);
        }

        public static string GetCachedText726()
        {
            return StringCache[726] ?? DecodeString(726, 15590, 35);
        }

        public static string GetCachedText727()
        {
            return StringCache[727] ?? DecodeString(727, 15625, 10);
        }

        public static string GetCachedText728()
        {
            return StringCache[728] ?? DecodeString(728, 15635, 21);
        }

        public static string GetCachedText729()
        {
            return StringCache[729] ?? DecodeString(729, 15656, 17);
        }

        public static string GetCachedText730()
        {
            // The count of 81 matches entry 705: 15673 + 81 = 15754, the start of entry 731.
            return StringCache[730] ?? DecodeString(730, 15673, 81);
        }

        public static string GetCachedText731()
        {
            return StringCache[731] ?? DecodeString(731, 15754, 15);
        }

        public static string GetCachedText732()
        {
            return StringCache[732] ?? DecodeString(732, 15769, 50);
        }

        public static string GetCachedText733()
        {
            return StringCache[733] ?? DecodeString(733, 15819, 20);
        }

        public static string GetCachedText734()
        {
            // The count of 1 at 15839 makes 15840 the start of entry 735.
            return StringCache[734] ?? DecodeString(734, 15839, 1);
        }

        public static string GetCachedText735()
        {
            return StringCache[735] ?? DecodeString(735, 15840, 10);
        }

        public static string GetCachedText736()
        {
            return StringCache[736] ?? DecodeString(736, 15850, 3);
        }

        public static string GetCachedText737()
        {
            return StringCache[737] ?? DecodeString(737, 15853, 3);
        }

        public static string GetCachedText738()
        {
            return StringCache[738] ?? DecodeString(738, 15856, 4);
        }

        public static string GetCachedText739()
        {
            return StringCache[739] ?? DecodeString(739, 15860, 6);
        }

        public static string GetCachedText740()
        {
            return StringCache[740] ?? DecodeString(740, 15866, 6);
        }

        public static string GetCachedText741()
        {
            return StringCache[741] ?? DecodeString(741, 15872, 2);
        }

        public static string GetCachedText742()
        {
            return StringCache[742] ?? DecodeString(742, 15874, 16);
        }

        public static string GetCachedText743()
        {
            return StringCache[743] ?? DecodeString(743, 15890, 18);
        }

        public static string GetCachedText744()
        {
            // 15908 + 69 = 15977. The three entries after this one each have a count of 12.
            return StringCache[744] ?? DecodeString(744, 15908, 69);
        }

        public static string GetCachedText745()
        {
            // The chain steps by 12 here: 15977, 15989, 16001, then 16013 for entry 748.
            return StringCache[745] ?? DecodeString(745, 15977, 12);
        }

        public static string GetCachedText746()
        {
            // 15977 + 12 = 15989, the start used here.
            return StringCache[746] ?? DecodeString(746, 15989, 12);
        }

        public static string GetCachedText747()
        {
            // 15989 + 12 = 16001, and 16001 + 12 = 16013 for the last entry.
            return StringCache[747] ?? DecodeString(747, 16001, 12);
        }

        /// <summary>
        /// Entry 748 is the last accessor in this run. Its start of 16013 plus its count of 14
        /// gives 16027, which a following entry would need as its start to keep the chain unbroken.
        /// </summary>
        public static string GetCachedText748()
        {
            // As in every accessor here, the cached slot 748 wins when it is non-null, and
            // DecodeString(748, 16013, 14) is reached only on null.
            return StringCache[748] ?? DecodeString(748, 16013, 14);
        }
    }
}
