/*
 * Migrates an old binary meta save into the JSON save shape read by JsonNetLoadingArchive.
 * CreateArchive calls GenerateUnitySaveJson, which tries the primary file and then the backup. For
 * each file, ParseSparkMetaDataSave checks the tagged header, reads the payload and decodes it to
 * JSON text, optionally through LZ4. ConvertSparkSaveToUnitySave then turns that text into the new
 * shape. During conversion, each old entity id is mapped to a current object name through
 * FindMetaObjectName and m_guidDict. All categories are merged into one flat data object inside a
 * versioned envelope. The class keeps only read-only lookup data, so its methods need no call
 * order beyond that chain; RemoveSave deletes both files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AM;
using AM.Android;
using AM.MetaSystem;
using AM.SaveSystem;
using LZ4;
using static MetaModel.MetaQuest;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Holds no mutable fields: the id table and the three record keys are fixed when the reader is
/// built. Every archive request therefore re-reads the files from disk, and the same files always
/// convert to the same JSON.
/// </summary>
[Obsolete]
public class MetaLegacySaveReader : MetaSaveReader
{
    /// <summary>
    /// Key of the only energy record read under CSagaMetaEnergy. The lives count, the
    /// unlimited-energy offset and the refill offset all come from this one entry; other energy
    /// entries are ignored.
    /// </summary>
    private readonly string m_energyLivesGuid = "c3cdc32e-6347-4d13-8c0d-3583c4ebdf34";
    /// <summary>
    /// Key of the coin record under CSagaMetaCurrency. Its Count!Quantity value becomes the
    /// Res_Coins count.
    /// </summary>
    private readonly string m_resCoinsGuid = "4b04b72b-7134-4ce3-a7c6-2b95c295ea6d";
    /// <summary>
    /// Key of the flames record under CSagaMetaCurrency. It is read with its own guard, separate
    /// from coins, so a missing flames entry does not affect the coin value.
    /// </summary>
    private readonly string m_resFlamesGuid = "2e32f382-5216-4081-ba81-7af74399ee25";

    /// <summary>
    /// Maps old entity ids to current object names and is consulted only through
    /// FindMetaObjectName. Every category of the old save is matched against this one table, and an
    /// id missing from it is silently dropped from the migration. To migrate a new kind of entity,
    /// add its id here. The collection initializer calls Add for each pair, so a repeated id would
    /// throw while the reader is being constructed. Names carry a kind prefix such as L_, Quest_,
    /// Variant_, PU_, Skin_ or Dragon_.
    /// </summary>
    private readonly Dictionary<string, string> m_guidDict = new Dictionary<string, string>()
    {
        { "f5d90ea6-8a21-4312-8a0f-065648583b9c", "L_00001" },
        { "2379b2fc-7ef9-465d-bf00-b840f3469251", "L_00002" },
        { "e816604e-7b62-4ed4-a3ca-7da8ff20e6ce", "L_00003" },
        { "c44fc7d9-4f31-4e27-9207-a970a19d8bfd", "L_00004" },
        { "c937fcc3-88b3-4bd6-a9b0-2cdaa18de894", "L_00005" },
        { "9016988e-fb63-4a5f-9aa7-bf7607b3b08f", "L_00006" },
        { "af781363-3e08-4b65-820a-5cdd58f13f96", "L_00007" },
        { "b8b6b573-873d-4a92-a639-df6932c2eb57", "L_00008" },
        { "55fb2951-bfe3-4a7c-8d47-e2b3850ddf1f", "L_00009" },
        { "b3d7d70f-1ee4-40a9-8b8b-c3dca553b80b", "L_00010" },
        { "c18036b6-5cb7-41ba-b5da-64ef120302aa", "L_00011" },
        { "1d35f0b5-4d05-451c-99aa-7c57349beba8", "L_00012" },
        { "7d4a1df9-43be-4dae-b9ad-9108be153639", "L_00013" },
        { "39f49257-b9cc-44f2-8499-cc2bf5f604cc", "L_00014" },
        { "7fe855d1-af98-4e04-99a6-8d6b6aa71393", "L_00015" },
        { "5508173c-74e9-4246-9412-c40aea99be3e", "L_00016" },
        { "a7ea7fa3-ef9d-407c-a777-a7a1e4c003d2", "L_00017" },
        { "cbd4b271-c493-48c9-8263-f4985810831f", "L_00018" },
        { "8da5e01e-a402-4546-a51a-cc704388fc98", "L_00019" },
        { "2ec1df7c-5d2e-4351-a096-efec9bc35eca", "L_00020" },
        { "6012f947-c384-4eb7-bc19-8ff1fd2f2ddc", "L_00021" },
        { "eb887a28-1837-43e6-ae5f-1f10cb5f2971", "L_00022" },
        { "6e0da59d-ec06-4ab1-9ad5-78fbbcc3319b", "L_00023" },
        { "9b64c151-c7bf-4e4a-a6eb-053fa16b24f0", "L_00024" },
        { "7092eb40-0d9e-4fe3-8b76-47e24c02c8dc", "L_00025" },
        { "da79eb0f-6542-407c-bcbf-ee1781fc4569", "L_00026" },
        { "719e64e7-df65-4f92-a55b-126290098506", "L_00027" },
        { "57102f53-9a46-42d7-80b6-874e74a26d9c", "L_00028" },
        { "b6645122-8f6f-46ac-8fd8-2f5f7505412e", "L_00029" },
        { "c48203c4-5697-4f7f-a872-7ddb57582ed5", "L_00030" },
        { "077d0012-94d5-4167-b130-39debf1fe5f0", "L_00031" },
        { "81bf3fea-aac4-4b5e-a5cf-dc8678434022", "L_00032" },
        { "d1a67922-1612-4e61-a8e3-f9327f9ec66c", "L_00033" },
        { "403358f1-229d-4d66-bf69-bbd833e83455", "L_00034" },
        { "8d98b8b2-3944-4d99-ac20-69a72d298291", "L_00035" },
        { "4bf25096-146e-4b85-b3ab-77adae49bf8b", "L_00036" },
        { "e6ec8eb4-4929-42f7-bbe9-0a9315761492", "L_00037" },
        { "a497742c-0497-4945-9705-44c3dd90ef57", "L_00038" },
        { "2f06fb38-8fef-47e7-873b-d1aabbc1040c", "L_00039" },
        { "ee3d6785-c8d1-428b-b4da-8b72af807bd0", "L_00040" },
        { "a15f3218-f302-44fc-bc1c-84398646defa", "L_00041" },
        { "38ac299b-6c34-40e3-a6a4-bf15e224e9b4", "L_00042" },
        { "f9c48666-905d-42d4-a995-8cc32beec31e", "L_00043" },
        { "05de4cd8-d60c-4496-8468-0e2dc127751f", "L_00044" },
        { "505f4456-e4fd-47d6-baf6-252778b4565c", "L_00045" },
        { "1961d261-6260-4967-b4ec-ddec9ce513ac", "L_00046" },
        { "7b03d035-2498-4294-bbd8-c4be3dff93f8", "L_00047" },
        { "c8fd1031-baa7-4183-85b6-bf64bd1394d7", "L_00048" },
        { "ba2b0329-2f0e-432e-9949-dd4b62211629", "L_00049" },
        { "997cc371-3459-45f9-88e1-a9800cf6dc3a", "L_00050" },
        { "1f1a10bf-d8f5-4776-8791-f7fe5d31cefa", "L_00051" },
        { "677bc5ce-258c-493e-b1d8-f7a55b2fc835", "L_00052" },
        { "16a955cf-4cae-439e-ac21-7d345003021c", "L_00053" },
        { "1d711f9d-6142-404f-b161-c0e62fd7e289", "L_00054" },
        { "8bc7d6db-f094-42ec-8d3f-d0e946ae3c2e", "L_00055" },
        { "74aeba2a-ed20-4857-8d0e-03c6f5280357", "L_00056" },
        { "37674935-99ad-40ee-b8c8-f9deb2aa75ae", "L_00057" },
        { "b26c9891-b0d2-47de-bc38-170f54d5099a", "L_00058" },
        { "3d88538d-87bf-4680-b84e-1be43bbfd647", "L_00059" },
        { "a29b7712-df64-40d4-b00e-b9080c36eaa4", "L_00060" },
        { "046850ee-22cd-455e-8474-06114ea05b71", "L_00061" },
        { "98d95f5e-a6a9-42dc-b596-540fff82c6b5", "L_00062" },
        { "d51ed32e-1f76-4419-92b2-b97460b4ee75", "L_00063" },
        { "b5b7573a-f662-4a01-b95c-bfdfc6526943", "L_00064" },
        { "d3a1cb0e-ada0-4efb-aaf5-2a305835fa84", "L_00065" },
        { "5e0a6a1d-67e4-449c-8b30-015361bcb697", "L_00066" },
        { "c7cdbee5-29ab-4552-947c-178dfcd8ce9e", "L_00067" },
        { "f04dfcbb-0a01-4c3a-abf7-107c65aaa6d7", "L_00068" },
        { "956f3c16-12cb-480d-ad5c-bd7db6a8bb44", "L_00069" },
        { "c9af21a0-540a-4e1a-bce4-b67c88bc0999", "L_00070" },
        { "8266dcba-2dac-4123-a6e5-6d02305d673b", "L_00071" },
        { "d7552f63-176b-4af2-b95f-ddc14b918fad", "L_00072" },
        { "5969d30a-6657-4e62-8d7e-5611c61db8be", "L_00073" },
        { "df0455da-f7f9-46c9-b9dc-d954d7e04da6", "L_00074" },
        { "6a903db0-190d-48f0-9a40-9050a3052ddc", "L_00075" },
        { "e2ac9cd3-d6a2-4200-a166-c1a63a5faca5", "L_00076" },
        { "a1967420-11c9-40b5-949a-b64be598e98c", "L_00077" },
        { "4693e688-3718-41ea-8a47-a0b7bac6ee32", "L_00078" },
        { "9021f458-40f6-423a-98f0-97a25af35c49", "L_00079" },
        { "9be99f3a-0064-404f-ad37-90a7b0aadd38", "L_00080" },
        { "e7e63646-cdd4-4695-9a5f-b9060be9c150", "L_00081" },
        { "9c0abd3c-9e95-4fc9-bfac-f4ef7ef37aeb", "L_00082" },
        { "e1fc3ab1-36e9-4776-9821-020b49a7bb65", "L_00083" },
        { "d5e239d6-17ae-4b00-b333-2dd6515a9b1e", "L_00084" },
        { "62113185-898d-4dd8-90c3-7878a9d2dd16", "L_00085" },
        { "91d73d68-169a-4819-9ff5-3d69eb2d83e3", "L_00086" },
        { "ce64d1bb-d92a-49b5-a37c-54bbe8c34597", "L_00087" },
        { "0337247c-3ac4-4ac0-ac52-bd2f2082e0ce", "L_00088" },
        { "66fca4f5-8699-4947-b19b-5052edfc7ec2", "L_00089" },
        { "08d40099-8173-4efe-bb84-a75029a12c55", "L_00090" },
        { "33571f23-4496-4a6e-b4d3-03cd48f280c8", "L_00091" },
        { "e2a2f62c-3720-400b-8d51-c2ac07ac0293", "L_00092" },
        { "b620b59a-c473-43c7-85f2-bc0c6b7887ad", "L_00093" },
        { "2230ce1e-04e6-4b15-b4e7-c2b23a1ded05", "L_00094" },
        { "148665e7-af0b-4188-86df-e93bc6ccf3a1", "L_00095" },
        { "de7351b5-8f4b-474f-b668-493ed0a5724b", "L_00096" },
        { "56d96ac4-66dd-410a-8062-c2d47c1967e3", "L_00097" },
        { "b51c8f4f-2e66-429f-8f4a-d14d31922e91", "L_00098" },
        { "a209fb6d-4684-4148-aa04-dcbc5eed4ec6", "L_00099" },
        { "70f38b1e-30d0-4975-81c2-1a9748d9addf", "L_00100" },
        { "4553a17c-3925-4299-9d39-8234a8c3fe50", "L_00101" },
        { "60ffb749-e7db-46ac-a786-355796f8a3ff", "L_00102" },
        { "ea5d2d9c-4efa-4c3f-9790-2a792698de29", "L_00103" },
        { "d532bab3-4768-4a7c-9f97-fc96b5b25edd", "L_00104" },
        { "55830660-1589-45c8-a736-6652c6831f81", "L_00105" },
        { "248fdfd5-1974-496b-9cf8-75b27eea9806", "L_00106" },
        { "ae1396c1-b0cd-4bd4-82a3-8df58db99d2f", "L_00107" },
        { "334d9579-9549-45e1-bc1e-c32542a43ad5", "L_00108" },
        { "2f54a358-1fbf-47ff-96b8-dfca94918929", "L_00109" },
        { "d62592fa-1292-47a4-b820-6eaa591beab2", "L_00110" },
        { "be3da0f6-8d3e-4f14-8d5c-b12a9ae6d9c6", "L_00111" },
        { "972f7976-41a7-47ab-a03b-52e11dea6663", "L_00112" },
        { "d6481a17-6e66-4062-aa02-d03a85eefa70", "L_00113" },
        { "bc8aa540-3a0c-4f71-a087-0d0b4b7d025a", "L_00114" },
        { "64881526-b675-44fd-95cf-160043c62751", "L_00115" },
        { "9699de60-c0d5-4c9f-a70a-bc1bc97bd41e", "L_00116" },
        { "e41bb1b5-2d82-4dce-9694-275e63348b9c", "L_00117" },
        { "878044e6-ab98-4ab4-a8e5-d2fa76943f14", "L_00118" },
        { "3aef8839-ef99-4c5d-9e91-d833a12a8d5d", "L_00119" },
        { "19b148cb-bdbb-492e-a104-6d04358017f6", "L_00120" },
        { "4289ad33-ca07-4a0e-b057-91600f86993c", "L_00121" },
        { "aa1bdb0e-ebfd-454d-8db6-0431ca920e35", "L_00122" },
        { "054d6579-9d0f-49a3-8220-a85e99491085", "L_00123" },
        { "9a849cd2-5d69-4b04-a54e-f9dceb98cab2", "L_00124" },
        { "304cf57a-0096-48ff-bb48-c97896a8c6af", "L_00125" },
        { "0943016c-cbed-4e59-b37f-d89f03dc86ab", "L_00126" },
        { "4016fa4d-8f9d-4525-b085-46b0903c175a", "L_00127" },
        { "d4a7a39d-f93c-45e7-b067-2cefe050164a", "L_00128" },
        { "80a441d0-de02-4684-91c0-7714150eff21", "L_00129" },
        { "c67b3426-e6f0-4ad2-8a79-ac59d8cab666", "L_00130" },
        { "cbaa34fa-19e7-4ca4-9a46-91703231490d", "L_00131" },
        { "43c65ee0-a98b-4633-aafb-bfb7801b280a", "L_00132" },
        { "3e7e803f-f64a-4ed6-b2e2-815b3b2d5ebe", "L_00133" },
        { "130ff793-3ea6-4ef6-92d9-d99684773e62", "L_00134" },
        { "cff3f4af-7e69-42e0-96d5-23d61ecccadc", "L_00135" },
        { "f34caef7-43d5-4ce9-8a17-175c94adfadb", "L_00136" },
        { "11f9057e-e3ab-4308-96c4-11649dece217", "L_00137" },
        { "b1914f8d-1ab4-4ce7-8b3d-720d24d8e1af", "L_00138" },
        { "af780ac4-1017-4bcd-8ddb-e809ed7ac530", "L_00139" },
        { "c448832e-d6aa-43e5-aac3-577d061c5a5c", "L_00140" },
        { "478e0cbd-5e63-48f3-8e6e-73b5b13a9cb2", "L_00141" },
        { "59d5ed87-6a4e-42af-83ee-87f0434d7beb", "L_00142" },
        { "7bff4c19-f84c-4844-b83f-8218fb6cc281", "L_00143" },
        { "5e0ca363-bd41-4760-800e-bb5427292647", "L_00144" },
        { "c2fdad54-f3c2-4fd1-99f9-b9bdc0a6b44d", "L_00145" },
        { "3571237c-6121-45b7-8d28-377e20034e4a", "L_00146" },
        { "ba284664-6e97-4eff-9303-79997ca432e9", "L_00147" },
        { "4d684676-4962-4b63-a4cb-567bb3258b6e", "L_00148" },
        { "fb47d5d3-36b1-4e8d-b624-a64a2394e400", "L_00149" },
        { "477facb9-3bd1-469a-9f46-be851ef7a48f", "L_00150" },
        { "dde30ab1-86ec-4d0e-99d2-82a93dd6578e", "L_00151" },
        { "f7f29a22-9138-4a37-9d21-8c9a2a220652", "L_00152" },
        { "cb0a66c6-dd40-4abe-af77-c4befa768f1b", "L_00153" },
        { "8fa61e92-8ebf-4319-9140-8d6fc6b82d61", "L_00154" },
        { "da2840e9-063e-482a-82b0-a41513041cb6", "L_00155" },
        { "44da0951-096b-4655-89a7-0827f9d6b511", "L_00156" },
        { "e75c0ed3-8d09-4311-8f68-837c3ad53bb4", "L_00157" },
        { "f538f66e-4726-440c-91d3-511387c07169", "L_00158" },
        { "0a58be3f-ef00-40c2-b1b1-693e561dbb25", "L_00159" },
        { "4a01b082-cc1f-45e4-9181-09c7ee804a04", "L_00160" },
        { "553195aa-b7ce-4c58-bc2c-053b6ea579ff", "L_00161" },
        { "355d9a81-5cae-4608-93a6-aa004d17aa1e", "L_00162" },
        { "799329c7-7036-4a79-bebd-d7bd2d38b58b", "L_00163" },
        { "8aafed7c-d201-429f-8051-6329da5dac54", "L_00164" },
        { "b6bc175f-764b-495d-a0ff-6bfb1e3de1b3", "L_00165" },
        { "32c88c72-0b9a-402e-832e-1d18d67fafc4", "L_00166" },
        { "8ac6394c-1e19-43cc-92c5-30ee3cc21177", "L_00167" },
        { "40259ca7-1863-4112-ac90-26586ed3c4e5", "L_00168" },
        { "952a4077-5455-4bdb-b38a-16aefdc989b8", "L_00169" },
        { "92c49b8f-96f8-4fc9-a1bc-5efc00a07a9e", "L_00170" },
        { "c2ce340f-c267-4c68-848c-09ad39096577", "L_00171" },
        { "f23036aa-6b81-49d5-bc14-9149837e80fc", "L_00172" },
        { "231a2f8a-b02e-415c-8d6a-88e3393abc84", "L_00173" },
        { "237779ac-24af-44ef-888d-408a4a02a73a", "L_00174" },
        { "d9b4f113-fce9-4d81-9397-cddf2ef1d744", "L_00175" },
        { "d93c0dc5-2014-4961-a83c-f0f9f2485588", "L_00176" },
        { "6f1631c4-f49e-4e6f-87d9-93d68ddf3c8d", "L_00177" },
        { "36de05b5-cd7d-458a-94d8-d3fecaa11f0a", "L_00178" },
        { "e3b14a76-4c09-494e-af35-c4daa14bdbac", "L_00179" },
        { "dc12aec2-d5f1-4092-a0b3-c45877c8ef7f", "L_00180" },
        { "e8c85c06-92f1-4b8f-b563-ea4ab0c809c5", "L_00181" },
        { "9a06c6f9-1f7b-4144-b277-176420dfd877", "L_00182" },
        { "87b250a3-55a6-4726-b13b-75af3b9f620e", "L_00183" },
        { "a125346f-da28-4129-8b05-cb56141b1e5d", "L_00184" },
        { "13b33e65-d903-495e-a2ac-729c91e6f6d4", "L_00185" },
        { "e7f21a9f-7504-4788-a7de-ce51f48ff0f2", "L_00186" },
        { "c8c2355c-732e-4799-9509-3e8d87900cce", "L_00187" },
        { "89d064eb-2cdc-4cbf-8bac-77b43cb59583", "L_00188" },
        { "3affa76c-6572-4444-b85b-8674e3ad5ad0", "L_00189" },
        { "57826b62-e651-4a71-9c79-040e7814a724", "L_00190" },
        { "20ccc7cb-68c4-413f-8c05-65bd411db169", "L_00191" },
        { "75d5418d-b9c0-478c-8361-8e015e35d8b9", "L_00192" },
        { "cea06eec-290b-4138-91d3-9c2c8b088cc5", "L_00193" },
        { "c71f1997-e9d0-4be1-81ce-6804f274bb84", "L_00194" },
        { "d6c8102e-4ae9-443f-baf8-928c47d70e4a", "L_00195" },
        { "b373c6d0-7ca3-4b0b-ace8-bd8dc89b76ee", "L_00196" },
        { "8c203cbf-bfe3-4be2-b309-f31a5cf8c04f", "L_00197" },
        { "f707ee34-0152-4465-b171-0096ff07f9cb", "L_00198" },
        { "f392bee1-181d-4ce1-9e59-6b0bdab04c28", "L_00199" },
        { "861bb827-fe6e-442b-a2bd-d27cfe911fad", "L_00200" },
        { "e117ef68-cf9f-457e-929f-f8997e0e795f", "L_00201" },
        { "0e532249-35cb-4465-ac3f-de7f50e38467", "L_00202" },
        { "adb3d730-b617-494c-bca1-eb468507e0c1", "L_00203" },
        { "402fa697-06ea-4621-bbea-4416c5de26fb", "L_00204" },
        { "2f21e92d-cc79-47db-a048-9e90b4ee68f3", "L_00205" },
        { "8aa44710-7729-414d-ac73-3aba3d3ed00f", "L_00206" },
        { "d029512c-abf3-4384-8bc3-daa3e5751af2", "L_00207" },
        { "c050f49d-e448-4153-b0c1-d31f09f87b45", "L_00208" },
        { "5f6634b4-f614-42f6-ac9e-e04fea0fdd47", "L_00209" },
        { "7645300f-dffc-46a7-9d29-06bea54b2316", "L_00210" },
        { "18673267-bdee-477d-acaa-b9b345e038a8", "L_00211" },
        { "21a5c9a4-f4de-4b8c-8db8-582bf78f48ff", "L_00212" },
        { "8c400828-49ea-460d-9342-f7b173593db1", "L_00213" },
        { "6424be5f-c3c1-4f8d-8e80-258810a198d5", "L_00214" },
        { "fb69cc68-52cf-4a48-ad87-392e474e5585", "L_00215" },
        { "03852837-fbc0-4bdb-a5e6-af39b676a2af", "L_00216" },
        { "583e4ebc-bb56-43ed-9291-ac605c5b4928", "L_00217" },
        { "1feabaec-f2d3-4a33-8252-b807a9bd88d6", "L_00218" },
        { "8cd2cd44-2edb-47e2-af66-cc893310f354", "L_00219" },
        { "d874a9ad-a29b-4c31-895d-d0787357ccb4", "L_00220" },
        { "5c32c5ee-7e0e-4c70-a292-d1dbd66d6bd0", "L_00221" },
        { "17041e27-ff36-46fc-8569-64c249338a37", "L_00222" },
        { "1e6a450d-5da6-47c9-8929-37a1bd68b853", "L_00223" },
        { "cce7220f-e00e-4fde-8df0-830420bca5bd", "L_00224" },
        { "ae0782f4-4f7e-4050-a00b-c87c120429c1", "L_00225" },
        { "4c2c2577-099e-41f3-a12e-8e82d3bac7a0", "L_00226" },
        { "f4351b86-b0b2-424e-8a5a-5dd360d7cac8", "L_00227" },
        { "2d93e299-cc9f-4def-9a61-8d6f79abb52f", "L_00228" },
        { "220f2ea7-8d0a-4ec7-8219-6ace198d445f", "L_00229" },
        { "562a9b3f-7dc2-44fe-b9b6-b8726d24241f", "L_00230" },
        { "77b873fc-2b2d-4874-816b-3a66165691fa", "L_00231" },
        { "b67cc2a3-7b01-42cf-893d-b25334670dd0", "L_00232" },
        { "3886a772-b55c-4140-938e-cee10146741d", "L_00233" },
        { "d558522f-d667-4dcc-a1a6-b61c6b66bf56", "L_00234" },
        { "8bcf84fb-2505-404f-906f-6069db7ba1b5", "L_00235" },
        { "d7705cb1-e34b-401f-a81b-1cfc936557af", "L_00236" },
        { "39f07cc4-7948-4582-a6c6-e29846936ab2", "L_00237" },
        { "77c526c1-504d-4bc8-bac6-f008c0f32f48", "L_00238" },
        { "bf7c7b3d-b637-48c7-a201-1cf48507851a", "L_00239" },
        { "6d4b40ee-0849-4e42-bfeb-5b96e75cbdb0", "L_00240" },
        { "8406b7f9-c139-4d46-a55f-6f29b2d91eb6", "L_00241" },
        { "351ec624-b57d-4379-a80f-79efe12e2e38", "L_00242" },
        { "38cb3f74-a2b4-4b11-a0ca-d0332ee91724", "L_00243" },
        { "a97ae2e6-2816-4e89-a3f5-bd6718bde1d5", "L_00244" },
        { "79538a3c-da08-45fc-81e5-2ecbd6c41b5b", "L_00245" },
        { "8bdcdf2f-16e6-40e1-80a3-2b71a93506db", "L_00246" },
        { "2b1d56c7-818c-4275-9e17-0dcda7d198c1", "L_00247" },
        { "a5e30255-4c9b-4b6b-887a-80d209011b52", "L_00248" },
        { "ea085edf-a6b7-43c5-8162-af8c5557118c", "L_00249" },
        { "fc87f1a8-0534-4c8f-86e6-345beb7749c1", "L_00250" },
        { "0b4183b0-0e24-4961-b5db-7cd42a80603a", "L_00251" },
        { "d564630b-f4e6-4969-9c1b-8ace729e1f67", "L_00252" },
        { "33028244-bb38-400a-9a23-59b8f242609c", "L_00253" },
        { "6bb40f61-bbaa-4d51-90bf-60637bd82877", "L_00254" },
        { "fcbba920-17a2-4b9e-9222-99e908d842a3", "L_00255" },
        { "2f235ab6-5a37-4778-9c72-b6c720f65a76", "L_00256" },
        { "98cc6f56-851a-41ef-b683-5cb197734ba6", "L_00257" },
        { "1c39abc5-0096-4337-8070-b3faa2013fef", "L_00258" },
        { "444e367d-7ec4-4031-9d15-56792c573a8e", "L_00259" },
        { "bb926ef7-3221-424d-b006-8dec2364eacc", "L_00260" },
        { "19ce433c-f407-4757-86e2-01e5f0361e38", "L_00261" },
        { "d37fdec4-2845-452d-abb5-f3d9f880398d", "L_00262" },
        { "cb872231-e672-4934-81a3-9d6b406e5bec", "L_00263" },
        { "9c43401a-abce-40f0-a396-7177886d611a", "L_00264" },
        { "4ce570fb-f062-4e34-a94e-51367d56c4bb", "L_00265" },
        { "922f2c8f-588a-4027-a3ae-698e4e5ad9ab", "L_00266" },
        { "a1c8cc0a-cb85-4e4e-b2f4-375a11c3c53c", "L_00267" },
        { "fabedd65-7bf1-4704-a705-177a29ad3e1e", "L_00268" },
        { "e1007b32-6d31-4fca-895c-e30a39c2fec9", "L_00269" },
        { "40705503-71f7-4f10-85ec-9df0b7c01452", "L_00270" },
        { "d9e417a8-c022-49e0-bca7-0f12f966433f", "L_00271" },
        { "e13343c7-65ab-4725-bbc4-44bd235ef45f", "L_00272" },
        { "3ff792b4-0f9a-4a43-bbf3-927aef18cad8", "L_00273" },
        { "eed4a1c7-4f47-447d-993e-a9b32cdcf2db", "L_00274" },
        { "4ad7436d-9a10-45d2-abf2-453852799d34", "L_00275" },
        { "d6733b41-072d-4f21-b66f-9de2ce982acd", "L_00276" },
        { "8eaff0f5-1b4f-4277-86b3-757ff1239e6e", "L_00277" },
        { "a2c61df6-b543-421b-93bc-d334ffab79ad", "L_00278" },
        { "a9038acb-d829-4eb0-a8e4-16fd875d2c46", "L_00279" },
        { "3e44f374-dbf4-40d8-be5a-6eb835e89294", "L_00280" },
        { "b0a701aa-64c1-445b-9eb1-400751c7cec6", "L_00281" },
        { "dbb60d7a-07f4-4577-820d-5e093ca62aa1", "L_00282" },
        { "39c87ab1-b29b-4a09-8f63-3dadb4d58677", "L_00283" },
        { "db3cc4e5-8292-464f-a379-ed7eb1733a7c", "L_00284" },
        { "3546317a-456e-4349-97f0-6d641770c975", "L_King_001" },
        { "0b33f0ea-4392-4d12-ae72-9b8827edab8e", "L_King_002" },
        { "8ab7f8e9-8db3-409e-b240-8fd662232833", "L_King_003" },
        { "2cc90a3d-9dd3-4ff5-85b4-5afc1f67bb1e", "L_King_004" },
        { "b0492c9d-6d94-42ad-b1aa-3be07521ed28", "L_King_005" },
        { "e9ee6a41-29d7-4454-b650-2152f2409e8f", "L_Painter_001" },
        { "9905ff73-b785-44dc-b0e2-f7f72a8c7870", "L_Painter_002" },
        { "7f4c264b-17ea-43c2-b4c5-13a520412fb0", "L_Painter_003" },
        { "8d12edd6-43bb-469d-bc88-738a1bd3e71d", "L_Painter_004" },
        { "db2d74bd-5145-496f-ada2-ac2d19b94435", "L_Painter_005" },
        { "217b1080-b432-4d5d-918d-563521ab13d6", "L_Weather_001" },
        { "d03cae1b-31f9-4050-8d3c-0b57f4a1eab2", "L_Weather_002" },
        { "4948d223-4266-4d1c-a656-d25d311e32cd", "L_Weather_003" },
        { "adfe1435-e7e2-4812-8634-7c2d6476ef7c", "L_Weather_004" },
        { "b7a8a4da-6e36-40b8-bcc2-26c1e997a1f0", "L_Weather_005" },
        { "38e95c02-2329-45ac-8c69-bfc840810bae", "L_Bosun_001" },
        { "6c8ab34c-ed8c-4052-86e0-88154cd0c603", "L_Bosun_002" },
        { "d5eab292-1551-42bc-a35f-6f5adef1bec1", "L_Bosun_003" },
        { "c65a7113-acb3-4409-82bb-98f214db4482", "L_Bosun_004" },
        { "b16c7f1b-5fff-42cc-bb99-11103aa09ee6", "L_Bosun_005" },
        { "359f045e-d127-4947-a703-522033612c54", "L_Miller_001" },
        { "43f4183b-ebe9-4279-9fd3-e009bbb88650", "L_Miller_002" },
        { "0b1c966f-e68d-4df6-a37a-6abe77d9dfb5", "L_Miller_003" },
        { "f910d8d3-1644-418e-80fd-89fb0925664d", "L_Miller_004" },
        { "b1ce039c-7cb9-44c4-aa7d-e816df7e7af3", "L_Miller_005" },
        { "4037c12e-ea80-4146-a8ba-3c59514e4e5a", "L_Miner_001" },
        { "0fdfd13c-fe03-4414-a0c3-601647b3d9e7", "L_Miner_002" },
        { "d5e9795a-11fa-491e-b790-4f8d6c4c94f7", "L_Miner_003" },
        { "c603989f-d89a-4cb4-8009-55f31caec9c7", "L_Miner_004" },
        { "8f398136-3ad7-4305-a693-1d6b33273b55", "L_Miner_005" },
        { "a94faa3b-2916-44b8-a6f2-d4c26b2dffa6", "L_Postman_001" },
        { "39477c53-f48e-4be7-9e93-370e13e357c2", "L_Postman_002" },
        { "0dfdfe8d-b539-4376-8cf0-6a1223652160", "L_Postman_003" },
        { "d6fb6ceb-89d1-47fa-976f-5bb74b95a065", "L_Postman_004" },
        { "7982fdff-4df3-438c-a832-36fb98b21013", "L_Postman_005" },
        { "43763a5a-be63-409e-af93-fba9391916e7", "L_Florist_001" },
        { "e73797a8-ab40-49da-aa42-78a24e8d3ca9", "L_Florist_002" },
        { "3159087e-6776-4bbc-a40e-382a2b38023b", "L_Florist_003" },
        { "533d5b6b-251d-492b-a585-49054e2623eb", "L_Florist_004" },
        { "85522f99-8656-42d7-84b8-e8fd86457e0a", "L_Florist_005" },
        { "302269ea-2129-4f91-96b8-407efe4f0703", "Quest_RebuildCastle" },
        { "a803da37-f626-481d-8b70-1d749d4e060f", "Quest_SquareFountain" },
        { "afec1a79-19cf-440e-a19a-4586c5d9eab4", "Quest_ReviveCastle" },
        { "cec5ac73-429e-449b-9178-b1abcaa198f8", "Quest_ReviveFruitTrees" },
        { "c131faac-efd2-486c-905a-d00c22fbc9f0", "Quest_CleanFountain" },
        { "7807708c-18b7-40f8-b060-de5c567089fb", "Quest_Painter" },
        { "370a63a9-d26b-43f5-9612-d62967a087c5", "Quest_RevivePainterArea" },
        { "d63f24db-30b8-4516-bb4d-ac44c2007bcb", "Quest_PainterHut" },
        { "3568ff1b-1495-44f5-9015-c6a52db6aef2", "Quest_PainterTrees" },
        { "a922b432-0796-4a86-a652-2f0631caf42e", "Quest_GoodWeatherDragon" },
        { "1caa8440-62af-4b57-938a-944e2eeaf654", "Quest_SquareRoads" },
        { "2bd1ea2f-9cd3-442c-bc95-9123013c5604", "Quest_SquareBridges" },
        { "46f63cd1-91d4-45a8-acdd-cd7e5e697326", "Quest_SquareShrubberies" },
        { "a3099f17-d7a1-42c0-a9fe-46fd93f6ec12", "Quest_CastleFlowers" },
        { "dc03ba23-21ea-40a2-ac58-75ba7e3c59ea", "Quest_CastleTorches" },
        { "f2a11d3a-ab8c-4152-a075-3f36592aac46", "Quest_ElderHouse" },
        { "4ed7c9d9-2410-4f53-b4d6-99adcee21e80", "Quest_BridgeToIsland_2" },
        { "bef08cb4-fafc-41aa-bcb5-909a7bbb17c2", "Quest_DisperseIsland_2" },
        { "108ad413-07d2-4247-a008-23a25102bf35", "Quest_WeatherDragonHut" },
        { "6cce77e9-c1f1-4975-b88c-c6c1fa1d79fa", "Quest_RemoveRubble" },
        { "41ce754f-930e-4bfe-b8f0-b9b419f904ac", "Quest_WeatherRoads" },
        { "ff4e3621-6603-4bd2-8a05-71bd55fe70c9", "Quest_Quay" },
        { "77c24da7-5528-4f95-8f64-48186d297916", "Quest_BridgeToGoldMine" },
        { "5f9ec2ec-f258-434e-b69f-950125a1a05a", "Quest_QuayLanterns" },
        { "18b1057d-856e-4bfe-8af1-74e5b4e8bf77", "Quest_WeatherVane" },
        { "0415761d-4dec-4ae4-99ef-fdd4435833db", "Quest_Lighthouse" },
        { "5ed980a7-85ab-429a-8111-024f3d2b3ac7", "Quest_LightLighthouse" },
        { "16392f50-fff4-48d8-8557-f776c6f401fe", "Quest_Bosun" },
        { "24b17fd4-6026-4bdf-be94-8519f0fd8b98", "Quest_BosunHut" },
        { "85b37378-72aa-450d-8830-5c110b3c3926", "Quest_CleanAroundMill" },
        { "e52df024-1e01-46a3-95fb-b04645691e4f", "Quest_Mill" },
        { "66df6385-947e-450d-877a-79bc0bb9978d", "Quest_MillWheel" },
        { "56f15d0e-35c6-49ed-8fb4-1074a7b6a056", "Quest_MillMirror" },
        { "3bde351e-8b2f-4250-8001-afda7efec43a", "Quest_Miller" },
        { "93ae2bbe-d753-4470-ab85-56b15a702776", "Quest_MillerHut" },
        { "0e473454-158b-4f19-87ea-018f23fbde7a", "Quest_CleanAroundMine" },
        { "2a6b9917-4d2f-4c10-a4f6-ef874e76c9e2", "Quest_Goldmine" },
        { "1d84a5f3-2345-44a3-84e0-e6c4846df69e", "Quest_MineTorches" },
        { "f7a244cc-f447-4800-923a-603dba452682", "Quest_UncoverMinerEgg" },
        { "b4e0102e-1d42-4f83-a212-2971a46634ec", "Quest_Miner" },
        { "245cf61f-6f32-4bf1-a712-b7a24d4bb58a", "Quest_MinerHut" },
        { "67bf3853-a018-4f11-ad62-352bdd267af1", "Quest_CampfireWood" },
        { "6035f26d-4cb3-40e0-b5a2-0ca34896c9f6", "Quest_Campfire" },
        { "56bf06de-0942-42a6-92e5-4d870e03158f", "Quest_Potion_1" },
        { "0ea394ed-2811-4fbd-a757-c4c05cb2282d", "Quest_CastSpell_1" },
        { "94ef6268-3b4e-40ba-a226-04058c5f5c4e", "Quest_Florist" },
        { "0e5953ef-280b-420f-92b2-963bddedf295", "Quest_CenterBridge_1" },
        { "5f70fe74-41e0-4ce9-9ed8-23ef14cf07fb", "Quest_CleanArea_3" },
        { "d28d33b8-48dd-4bd9-a041-3357539186d4", "Quest_FloristStall" },
        { "f62c8402-bcef-4c57-9bbd-d7b53a9f946a", "Quest_CleanArea_2" },
        { "bbf770da-1710-4b54-87ca-f4a526597494", "Quest_DisperseIsland_3" },
        { "79c172e1-7f23-4167-b408-d4060314f680", "Quest_BridgeToIsland_3" },
        { "9418c41c-a3c4-43ee-bcd5-1fc3759a6884", "Quest_CleanArea_1" },
        { "da76117d-e88d-4524-a4f8-8ae46c224b14", "Quest_RemoveFallenTree" },
        { "c2c8588e-37a6-4552-bd7e-1efb6b880492", "Quest_StatueStairs" },
        { "cfa8ab16-3f5e-4a3b-906a-3228a685cb88", "Quest_GateToIsland_3" },
        { "36d91022-39a7-4178-bf43-51979f652c78", "Quest_CleanArea_8" },
        { "502f68a7-5b0f-4fe9-b15b-0235f30fa9b6", "Quest_TalkToTheWitch" },
        { "d918b5a9-5a83-4075-b242-d4503dfa7b9b", "Quest_Postman" },
        { "99700cf2-f666-4d48-94c6-fd70eec11d92", "Quest_GatherIngredients_2" },
        { "552beabc-997e-4915-9c0d-f4e1e66227e9", "Quest_Potion_2" },
        { "847249d5-1e90-44f8-9a36-9e9271367a98", "Quest_PostOffice" },
        { "f97f80b1-9283-488d-ad84-c8ee27fa2fb7", "Quest_ElderMemo" },
        { "12784391-e10c-43ec-ac62-a972a1950055", "Quest_OrderCauldron" },
        { "0d6a7fbb-508b-4a61-9a17-1e630f8f584c", "Quest_SendLetter" },
        { "ffe90fca-5c63-44d3-a899-d55920e20b9b", "Quest_Riverbed" },
        { "28fe61d9-329c-47be-b356-429051fda8e9", "Quest_PostmanTrees" },
        { "7582f747-91cb-4e0e-818c-b44b9e953f31", "Quest_GatherIngredients_1" },
        { "22a1a1ff-f4ab-45e0-a287-0093c8b9b05d", "Quest_FairFountain" },
        { "98862d18-8ff3-4df1-aaa2-b6bddb61b66c", "Quest_Crystal" },
        { "6a87fcc4-f1b8-4893-9ce2-b3d52d34b764", "Quest_FairRoads" },
        { "df7c8f73-815e-4eb3-9f31-e4d6d2493a84", "Variant_SquareFountain_1" },
        { "859a510f-fd09-4d5d-aca8-5ed058656057", "Variant_SquareFountain_2" },
        { "0046d38c-d9d4-44d4-93aa-2c78836e18f9", "Variant_SquareFountain_3" },
        { "89a1150f-2469-4874-889d-d8376e075131", "Variant_SquareRoads_1" },
        { "0bb94da1-c43d-4c7a-b3e9-951bf7e95aed", "Variant_SquareRoads_2" },
        { "1120301f-ac4b-42df-a0a0-0b6f76643a18", "Variant_SquareRoads_3" },
        { "448260d1-7b5c-4d6d-a4a7-49257128618b", "Variant_SquareBridges_1" },
        { "3385621f-f2ea-4246-a781-9fa099bf297b", "Variant_SquareBridges_2" },
        { "335f0cfb-69bb-4522-be0f-7354204c44e3", "Variant_SquareBridges_3" },
        { "ad964c15-b8fc-406f-b33f-fb07fb7faa36", "Variant_SquareShrubberies_1" },
        { "f8fedb48-8ed6-4d1c-8d79-5a2328528fcf", "Variant_SquareShrubberies_2" },
        { "384a4efa-0062-443e-af14-fad656334a80", "Variant_SquareShrubberies_3" },
        { "2b7bddbf-69c5-420b-90a4-c873f28523c5", "Variant_CastleFlowers_1" },
        { "7d0582bf-e2cc-415f-a06b-e1ac17c9a16e", "Variant_CastleFlowers_2" },
        { "ec5950d3-f7b3-485f-97d1-263198272d86", "Variant_CastleFlowers_3" },
        { "749b3a54-7240-4f65-8e91-c0b5f4eb2c00", "Variant_ElderHouse_1" },
        { "d27c4e98-e7c7-4052-bc6d-1e0951a37d12", "Variant_ElderHouse_2" },
        { "8ed5103f-6159-49fa-bb96-d2b89aa41cd3", "Variant_ElderHouse_3" },
        { "3970dc6c-93d3-4b86-ab3d-a4daa1f012dc", "Variant_PainterHut_1" },
        { "f67e1a9d-37a5-4b1e-b6ae-a8a806a0c4e8", "Variant_PainterHut_2" },
        { "33bbb8f2-b013-4552-9ed9-f42b2b667125", "Variant_PainterHut_3" },
        { "75127252-7dd9-4a74-93e5-eb83d95278e1", "Variant_BridgeToIsland_2_1" },
        { "56f44011-43c2-49b5-bf4b-e3f75219a969", "Variant_BridgeToIsland_2_2" },
        { "46fab9d9-f583-4c4a-a475-431f426cc082", "Variant_BridgeToIsland_2_3" },
        { "9bac4ec0-c7e2-4f00-b201-016d179dbf63", "Variant_WeatherDragonHut_1" },
        { "f99e3ae4-b8de-4515-a29d-fff60ac5cd4a", "Variant_WeatherDragonHut_2" },
        { "bc092210-2b77-4707-80a9-1fd8021e9c26", "Variant_WeatherDragonHut_3" },
        { "8a3f0d1d-92e1-4e32-a2e4-3753949ae702", "Variant_WeatherDragonRoads_1" },
        { "80a67c00-63b6-442f-a953-c94b405942ea", "Variant_WeatherDragonRoads_2" },
        { "ecfbe731-5f50-4b5b-9faa-c09fc08af339", "Variant_WeatherDragonRoads_3" },
        { "c3e75d5a-129e-4fef-b661-32fbdfeb9190", "Variant_Quay_1" },
        { "1aa4089c-84f0-4343-bf68-e32a7f3eab44", "Variant_Quay_2" },
        { "a3a7cb39-70f5-4bff-a172-9df4cccd1a14", "Variant_Quay_3" },
        { "df900d56-3179-4e4d-a9a4-80d482785778", "Variant_QuayLanterns_1" },
        { "3f552d4f-94f7-46b5-a28e-8019a978aa6a", "Variant_QuayLanterns_2" },
        { "72953349-910e-42e6-839f-f86f7ed85182", "Variant_QuayLanterns_3" },
        { "49948612-5cad-4cce-bcfd-2374eb3526da", "Variant_QuayWeatherVane_1" },
        { "ade3889b-7072-48ae-b3a6-4d7b309d5365", "Variant_QuayWeatherVane_2" },
        { "b0412cbf-b044-4395-b408-d8bf6e54afcb", "Variant_QuayWeatherVane_3" },
        { "4acca895-0a9a-4903-b22e-d4288852b11c", "Variant_QuayLighthouse_1" },
        { "10a96f01-7bca-4b0a-b440-8238248c282e", "Variant_QuayLighthouse_2" },
        { "174fc59a-ed9b-4be6-933b-dd854428543f", "Variant_QuayLighthouse_3" },
        { "9de4726f-924e-4ccb-ae06-a33ffbfd1033", "Variant_BosunHut_1" },
        { "796592dc-0662-45fe-93c5-50e34b0383f6", "Variant_BosunHut_2" },
        { "419caad7-370b-4cc9-903e-8ea4ac9e75fa", "Variant_BosunHut_3" },
        { "289826e5-daac-41a4-93df-919860e01b5b", "Variant_Mill_1" },
        { "9bc4cdfb-2aab-46b9-96ed-37076960b8d0", "Variant_Mill_2" },
        { "f62899b8-309d-4001-a195-696c7d797e4c", "Variant_Mill_3" },
        { "28c7645b-b4ce-4edc-8730-13809051a267", "Variant_MillerHut_1" },
        { "6b5ca140-81f5-4cda-bf76-4f308bc60acf", "Variant_MillerHut_2" },
        { "fe22d5dd-4644-4d98-8c25-22a6fb533b26", "Variant_MillerHut_3" },
        { "54f53866-4f14-4df5-afdc-e2d3076524ba", "Variant_BridgeToGoldMine_1" },
        { "431108c2-2b7c-465a-b014-34797fb5d45b", "Variant_BridgeToGoldMine_2" },
        { "46916ae6-2098-4a88-a2d2-52473fe96913", "Variant_BridgeToGoldMine_3" },
        { "b8ac227b-62e4-4728-b517-0ea1142124d2", "Variant_GoldMine_1" },
        { "c8392265-5fae-4edc-a0a3-011892f751f0", "Variant_GoldMine_2" },
        { "6bece2d8-d5ee-40c3-bb56-7f7b0f5b2f16", "Variant_GoldMine_3" },
        { "5de27503-2fb2-4a60-9143-091c9e2b66a5", "Variant_MinerHut_1" },
        { "beda90b6-89ca-4d7f-b73f-9f149a23503b", "Variant_MinerHut_2" },
        { "2eb6fd21-26e2-45f7-b509-2f9a7c37e799", "Variant_MinerHut_3" },
        { "18ab0ae0-451a-45fd-a96f-72f77f5a7df0", "Variant_BridgeToIsland_3_1" },
        { "c2b1da51-47ac-4f59-9d8b-bf563478be33", "Variant_BridgeToIsland_3_2" },
        { "feb13e44-18f8-49c4-a2e9-15af15a3e6a7", "Variant_BridgeToIsland_3_3" },
        { "50c5e7c4-542f-4227-b640-84dfe8f3557a", "Variant_GateToIsland_3_1" },
        { "64109e6d-818c-43d0-bf5e-223b67ed4f71", "Variant_GateToIsland_3_2" },
        { "e7382e3b-f80e-47e5-ab69-26a2f650c6ba", "Variant_GateToIsland_3_3" },
        { "17ccb92a-2be7-48e2-9723-a47e185eb14d", "Variant_StatueStairs_1" },
        { "9905cf2a-f53d-474a-b224-53550a340246", "Variant_StatueStairs_2" },
        { "ebfe569c-a470-4150-aebe-58e4abce6358", "Variant_StatueStairs_3" },
        { "0abfe630-7dcd-47a3-ab4b-0a84b9bb0828", "Variant_PostOffice_1" },
        { "4287e916-16a8-4c8b-b867-c2e359c76072", "Variant_PostOffice_2" },
        { "f08c0cff-6bc1-44f6-9fc3-e945cb551c60", "Variant_PostOffice_3" },
        { "f0118c40-c2db-4963-883f-e13075ad6ef3", "Variant_FairBridge_1_1" },
        { "c3a0d8fb-230b-404f-a0e5-437e67c2abd8", "Variant_FairBridge_1_2" },
        { "03d99a9a-ed20-4296-9108-220f0a6a8c55", "Variant_FairBridge_1_3" },
        { "fb6aab8e-e041-4c4b-88a8-253929af2985", "Variant_FloristStall_1" },
        { "6c8a37b3-9ef6-4bc3-86ea-89048ecffa91", "Variant_FloristStall_2" },
        { "2a663925-758d-4ca7-8679-fc61bdc390c3", "Variant_FloristStall_3" },
        { "c4ec9cf3-fd22-4a95-a2c9-1930562cd355", "Variant_FairFountain_1" },
        { "e6c59f92-5f9c-45fa-8064-5c412472202f", "Variant_FairFountain_2" },
        { "c25fdee0-fd01-4e1c-8802-91ffaf42f87e", "Variant_FairFountain_3" },
        { "d95de1f9-3b8e-4dde-a43c-c5b3d75f39b0", "Variant_FairRoads_1" },
        { "624977ec-62eb-4659-9548-cc6c5e93a31d", "Variant_FairRoads_2" },
        { "08aba673-7cb4-4f91-b115-db11c27f4920", "Variant_FairRoads_3" },
        { "39e5776e-e703-462e-9c11-a394b649d468", "PU_Cameleon" },
        { "6bc56116-26e3-4153-86ef-374dfe3f6b03", "PU_BombAndLine" },
        { "63c160ac-2771-4bd9-ac2c-62e59d4cb368", "PU_DoubleFlies" },
        { "f078caa9-0523-46c8-a9a6-0ff889070245", "PU_Parrot" },
        { "c5ecc321-9cdd-40de-83be-1fa1730adf25", "Skin_KingAlternative_1" },
        { "c105a144-8c97-48a0-a2ba-27364b7b7928", "Skin_PainterAlternative_1" },
        { "9dd7f3e1-6298-4bc0-9d8c-39d858892d2f", "Skin_WeatherDragonAlternative_1" },
        { "87e7ab9d-e4bd-422c-8c32-c4ba70128b7c", "Skin_BosunAlternative_1" },
        { "fdf8ba61-96de-4fb1-a99f-c575922d762c", "Skin_MillerAlternative_1" },
        { "ce9b38a8-0370-4399-a224-885399b7dea2", "Skin_MinerAlternative_1" },
        { "81c1aecc-e73a-4f11-a2d5-c60d33e46910", "Skin_PostmanAlternative_1" },
        { "7053a7cd-e1b7-4fc2-a566-41a27b80b26f", "Skin_FloristAlternative_1" },
        { "7b2fc09f-6738-4a78-8b0d-1a34aaefd6cd", "Dragon_King" },
        { "e5577ace-d4f3-4dc3-b1fb-7b13efde4725", "Dragon_Painter" },
        { "79142c5e-60ac-4247-b2ba-2032b9bc13c8", "Dragon_WeatherDragon" },
        { "ddff309e-3674-4d99-93c4-3cd0ac7675dc", "Dragon_Bosun" },
        { "996fdb5c-6e02-432e-8255-7855bd195354", "Dragon_Miller" },
        { "7d202f06-2fa9-42c8-ae2a-6bd7310b8937", "Dragon_Miner" },
        { "78b587bc-bfa0-44d8-b24e-4390d0488d6c", "Dragon_Postman" },
        { "828fd492-731c-4ec2-a27c-440a463470b8", "Dragon_Florist" },
        { "eab6d89a-b16d-4031-80f3-c7419d721e70", "Dragon_Guardian" }
    };

    /// <summary>
    /// Holds the fixed-size digest block of the header. Size must equal the byte count stored in
    /// the file, or every field after the digest is read from the wrong offset.
    /// </summary>
    private struct Digest
    {
        /// <summary>
        /// BinaryReader.ReadBytes returns fewer bytes than asked at end of stream without throwing.
        /// A file cut inside this block therefore fails on the next ReadInt32 instead.
        /// </summary>
        public static readonly int Size = 20;
        public byte[] data;
    }

    /// <summary>
    /// Runs the read-and-convert chain on the primary and then the backup file without building an
    /// archive. The bool result and the JSON are discarded, so the only visible effects are the log
    /// lines written when a file is missing or a step fails.
    /// </summary>
    public void ParseSaveFileTest()
    {
        GenerateUnitySaveJson(out var unitySaveJson);
    }

    /// <summary>
    /// Both the primary and the backup file are deleted; a missing file or a delete error is
    /// ignored so one failure does not stop the other delete.
    /// </summary>
    protected override void RemoveSave()
    {
        try
        {
            // The primary and backup paths come from GetSavePath. Both sit under the same hidden
            // metasave folder.
            File.Delete(GetSavePath(false));
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            // This runs even if deleting the primary threw, because each delete has its own try.
            File.Delete(GetSavePath(true));
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Always reports success.
    /// </summary>
    protected override bool OnComplete()
    {
        // Nothing is deleted or reset here. The old files stay on disk until RemoveSave runs.
        return true;
    }

    /// <summary>
    /// Yields nothing and never calls back when neither save could be read and converted.
    /// </summary>
    protected override IEnumerator CreateArchive(IReferenceResolver referenceResolver,
        Action<LoadingArchive> callback)
    {
        // All file reading, decompression and conversion happen synchronously during the first
        // MoveNext of this iterator. Nothing is spread across later steps.
        if (!GenerateUnitySaveJson(out var unitySaveJson))
        {
            yield break;
        }

        // The callback runs inside the using block, so the reader is disposed as soon as it
        // returns; the archive must consume the reader during the callback.
        using (StringReader reader = new StringReader(unitySaveJson))
        {
            // The resolver is passed through unchanged, since this reader resolves no references
            // itself. The StringReader starts at the beginning of the converted JSON.
            callback(new JsonNetLoadingArchive(reader, referenceResolver));
        }
    }
    

    /// <summary>
    /// Picks whichever file succeeds. True means unitySaveJson holds converted JSON ready for
    /// JsonNetLoadingArchive; callers must check the result before using the text.
    /// </summary>
    private bool GenerateUnitySaveJson(out string unitySaveJson)
    {
        // The primary save is tried first; the backup is read only when the primary is missing,
        // malformed or fails conversion, and on total failure the out value is whatever the backup
        // attempt left, which is null or unconverted text.
        return GenerateUnitySaveJson(false, out unitySaveJson) ||
               GenerateUnitySaveJson(true, out unitySaveJson);
    }

    /// <summary>
    /// Reads one file and converts it; false if either step fails.
    /// </summary>
    private bool GenerateUnitySaveJson(bool backup, out string saveJson)
    {
        // A failed parse returns at once, so a null string never reaches the converter.
        if (!ParseSparkMetaDataSave(backup, out saveJson))
        {
            return false;
        }

        // On success the ref value is replaced by the converted JSON. On failure it keeps the
        // decoded old text from the parse step.
        return ConvertSparkSaveToUnitySave(ref saveJson);
    }

    /// <summary>
    /// Primary and backup saves live side by side in the same hidden folder.
    /// </summary>
    private string GetSavePath(bool backup)
    {
        // Paths are built by plain string concatenation with forward slashes. For example, the
        // backup becomes HiddenPersistentDataPath followed by /metasave/metasave_backup.bin.
        return Platform.HiddenPersistentDataPath +
               (!backup ? "/metasave/metasave.bin" : "/metasave/metasave_backup.bin");
    }

    private bool ParseSparkMetaDataSave(bool backup, out string sparkSaveJson)
    {
        // Assigned first, so every false return, including the missing-file case and any exception
        // in the try, leaves a null out value.
        sparkSaveJson = null;
        string path = GetSavePath(backup);
        // A missing file is logged with Debug.Log, not Debug.LogError. Parse failures further down
        // are logged as errors instead.
        if (!File.Exists(path))
        {
            Debug.Log($"Spark save file not found: {path}");
            return false;
        }

        // File.Open with only a mode opens the file for reading and writing with no sharing. A
        // file that cannot be opened that way throws into the catch. The using declaration closes
        // the stream on every exit from the method.
        try
        {
            using BinaryReader binaryReader = new BinaryReader(File.Open(path, FileMode.Open));
            // Layout read in order: 4-char "mdjn" tag, int32 format version, and for version 1 a
            // flag byte, int32 decompressed length, 20-byte digest, int32 payload length, the
            // payload and a 9-char "_end_mdjn" tag. Any change to the order breaks every later
            // field.
            var chars = binaryReader.ReadChars(4);
            // ReadChars decodes with the reader's default UTF-8 encoding. The ordinal compare
            // requires an exact, case-sensitive match of all four characters.
            if (!string.Equals(@"mdjn", new string(chars), StringComparison.Ordinal))
            {
                throw new Exception("'mdjn' sequence not found");
            }

            // BinaryReader reads the int32 little-endian. Only the value 1 has a known layout; any
            // other value stops before more bytes are read.
            var version = binaryReader.ReadInt32();
            switch (version)
            {
                case 1:
                {
                    // Only 0 (raw UTF-8 text) and 1 (LZ4-compressed text) are accepted. The check
                    // comes after the end tag is verified, so a bad flag with a bad tag reports
                    // the tag error.
                    var compressedFlag = binaryReader.ReadByte();
                    // This is the exact size of the text after decompression. It is used only when
                    // the flag is 1, as both the buffer size and the decode length.
                    int decompLen = binaryReader.ReadInt32();
                    // The digest bytes are read only to advance the stream past them; nothing here
                    // compares them against the payload.
                    Digest meta;
                    meta.data = binaryReader.ReadBytes(Digest.Size);
                    // A negative length makes ReadBytes throw, and a length beyond the end of the
                    // file returns a short array. The catch turns both into a false result.
                    var compLen = binaryReader.ReadInt32();
                    byte[] compData = binaryReader.ReadBytes(compLen);
                    // The end marker is checked after the payload is read, so a compLen that is
                    // too large or too small shows up here as a missing marker rather than as a
                    // decode error.
                    var endFlag = binaryReader.ReadChars(9);
                    if (!string.Equals(@"_end_mdjn", new string(endFlag), StringComparison.Ordinal))
                    {
                        throw new Exception("'_end_mdjn' sequence not found");
                    }

                    if (compressedFlag == 0)
                    {
                        // The payload is decoded as UTF-8, so non-Latin player or dragon names
                        // keep their characters in the resulting JSON.
                        sparkSaveJson = Encoding.UTF8.GetString(compData);
                    }
                    else if (compressedFlag == 1)
                    {
                        // A negative stored length makes this allocation throw an
                        // OverflowException. That is reported as false, like the other header
                        // errors.
                        byte[] decomp = new byte[decompLen];
                        // Decompression targets a buffer sized from the stored decompLen; if that
                        // length disagrees with the real output the codec throws and the catch
                        // below turns it into a false return.
                        LZ4Codec.Decode(compData, 0, compLen, decomp, 0, decompLen, true);
                        sparkSaveJson = Encoding.UTF8.GetString(decomp);
                    }
                    else
                    {
                        // A flag other than 0 or 1 is treated like an unknown file version, so the
                        // caller falls back to the backup file.
                        throw new Exception("Unknown verion of meta data save file. Please update application to newest version.");
                    }
                    break;
                }
                default:
                    // Versions other than 1, whether older or newer, are rejected here with no
                    // attempt to read the rest of the file.
                    throw new Exception("Unknown verion of meta data save file. Please update application to newest version.");
            }

            // Reached only after the end tag matched and the payload became text. Whether that
            // text is valid JSON is first checked by JObject.Parse during conversion.
            return true;
        }
        catch (Exception e)
        {
            // Every parse failure, including a truncated file that makes BinaryReader throw, is
            // logged and reported as false instead of propagating.
            Debug.LogError("Convert spark save error, ParseSparkMetaDataSave, backup(" + backup +
                           "), path(" + path + "): " + e);
            return false;
        }
    }

    /// <summary>
    /// Maps an old id to the current object name; false when the id is unknown.
    /// </summary>
    private bool FindMetaObjectName(string guid, out string metaObjectName)
    {
        // Dictionary.TryGetValue throws on a null key. The catch turns that into a logged false,
        // so callers can pass values read from JSON without their own null checks.
        try
        {
            return m_guidDict.TryGetValue(guid, out metaObjectName);
        }
        catch (Exception e)
        {
            Debug.LogError("Convert spark save error, FindMetaObjectName: " + e);
            // The out parameter must be assigned on every path, so it is set to null before the
            // false return.
            metaObjectName = null;
            return false;
        }
    }

    /// <summary>
    /// Works in three stages. It collects each old category into typed dictionaries keyed by new
    /// object name, writes them in a fixed order into one data object, then wraps that object in
    /// the archive envelope. saveJson is replaced only when every stage completes; an exception
    /// that escapes the inner guards leaves it unchanged and returns false.
    /// </summary>
    private bool ConvertSparkSaveToUnitySave(ref string saveJson)
    {
        try
        {
            // Parse throws on malformed text or on a root that is not an object. The category
            // loops then index entities directly, so a save missing entities or any level, quest,
            // decoration, hatch, owned-decoration, power-up or skin category throws and fails the
            // whole file. The energy, currency, player and dragon reads each have their own catch
            // and fall back instead.
            var sparkSave = JObject.Parse(saveJson);
            // Fallback base time used when the save's "time" block is missing or invalid; all
            // stored second offsets are added to this date, so a fallback shifts hatch, refill and
            // unlimited-energy times accordingly.
            var date = new DateTime(2018, 1, 1);
            try
            {
                // All six fields must be present and form a valid date; one bad field keeps the
                // whole fallback date, not a partial mix.
                date = new DateTime((int)sparkSave[@"time"][@"year"], (int)sparkSave[@"time"][@"month"],
                    (int)sparkSave[@"time"][@"day"], (int)sparkSave[@"time"][@"hour"],
                    (int)sparkSave[@"time"][@"minute"], (int)sparkSave[@"time"][@"second"]);
            }
            catch (Exception)
            {
                // ignored
            }

            // convert metaLevel
            Dictionary<string, LevelData> metaLevelData = new Dictionary<string, LevelData>();
            // convert quest
            Dictionary<string, QuestState> metaQuestData = new Dictionary<string, QuestState>();
            // Hatch quests carry an end time as well as a state, so they get their own map and
            // output shape, separate from metaQuestData.
            Dictionary<string, HatchQuestData> metaHatchQuestData = new Dictionary<string, HatchQuestData>();
            // The value is true for a selected decoration and false for one that is owned but not
            // selected. A decoration that is neither gets no entry and is not written.
            Dictionary<string, bool> metaDecorationData = new Dictionary<string, bool>();
            // convert power up 
            Dictionary<string, PowerupData> metaPowerUpData = new Dictionary<string, PowerupData>();
            // convert skin 
            Dictionary<string, SkinData> metaSkinData = new Dictionary<string, SkinData>();
            // special handling for dragon names
            Dictionary<string, string> metaDragonName = new Dictionary<string, string>();


            // Checks run in a fixed priority, so a quest flagged both Finished and Active still
            // maps to Finished; reordering these branches changes the migrated state of such
            // quests.
            Func<JProperty, QuestState> questStateUtil = (JProperty prop) =>
            {
                // This helper classifies plain, decoration and hatch quests alike. Each flag is
                // read as a bool with false as the default, so a missing key acts as false and an
                // entry with none of the four flags set ends as NotStarted.
                if (SaveReaderUtils.GetValue<bool>(prop, @"Finished!Finishable", default))
                {
                    return QuestState.Finished;
                }

                else if (SaveReaderUtils.GetValue<bool>(prop, @"Active!Done", default))
                {
                    // Done is checked before Working, so an entry with both active flags set maps
                    // to Done.
                    return QuestState.Done;
                }

                else if (SaveReaderUtils.GetValue<bool>(prop, @"Active!Working", default))
                {
                    return QuestState.Working;
                }

                else if (SaveReaderUtils.GetValue<bool>(prop, @"Started!Startable", default))
                {
                    // Pending is reached only when the finish flag and both active flags are false
                    // or missing.
                    return QuestState.Pending;
                }

                else
                {
                    return QuestState.NotStarted;
                }
            };

            // parse level data
            foreach (var levelData in sparkSave[@"entities"][@"CSagaMetaLevel"].OfType<JProperty>())
            {
                // Ids absent from the lookup table are skipped silently, so unknown levels are
                // dropped rather than failing the migration.
                if (FindMetaObjectName(levelData.Name, out var metaObjectName))
                {
                    // A level with no finish flag migrates as unfinished.
                    var isFinished = SaveReaderUtils.GetValue<bool>(levelData, @"Finished!Finishable", default);
                    // A missing tries value becomes 0, the int default, so such a level is written
                    // as m_tries 0.
                    var tries = SaveReaderUtils.GetValue<int>(levelData, @"Tries", default);
                    // Dictionary.Add throws on a second id mapping to the same name, which would
                    // abort the conversion; the table currently has one name per id.
                    metaLevelData.Add(metaObjectName, new LevelData()
                    {
                        m_finished = isFinished,
                        m_tries = tries
                    });
                }
            }

            // parse quest Data
            foreach (var questData in sparkSave[@"entities"][@"CVillageMetaQuest"].OfType<JProperty>())
            {
                if (FindMetaObjectName(questData.Name, out var metaObjectName))
                {
                    // A quest name already seen is kept with its first state and later duplicates
                    // are ignored.
                    if (!metaQuestData.ContainsKey(metaObjectName))
                    {
                        // Only the first entry for a name is classified; a later one never reaches
                        // questStateUtil. Output for these quests is the nested m_state form
                        // written further down.
                        metaQuestData.Add(metaObjectName, questStateUtil(questData));
                    }
                }
            }

            // parse decoration quest data
            foreach (var decorationData in sparkSave[@"entities"][@"CVillageMetaDecorationQuest"]
                .OfType<JProperty>())
            {
                if (FindMetaObjectName(decorationData.Name, out var metaObjectName))
                {
                    // Because plain quests are parsed first, a name already present as a plain
                    // quest is not recorded again here and its selected decoration is not stored
                    // either.
                    if (!metaQuestData.ContainsKey(metaObjectName))
                    {
                        // A quest with no selection yields an empty string, which is not a key in
                        // the table, so no decoration is stored for it.
                        var decoratorName =
                            SaveReaderUtils.GetValue<string>(decorationData, @"Selected!Selection", "");
                        // store the selected decoration
                        if (FindMetaObjectName(decoratorName, out var decoratorMetaObjectName))
                        {
                            // The selected decoration is stored with the value true; the
                            // owned-decoration pass below must run after this loop so it does not
                            // add the same name again as unselected.
                            metaDecorationData.Add(decoratorMetaObjectName, true);
                        }

                        // Decoration quests share metaQuestData with plain quests, so both are
                        // written later in the same m_state shape, keyed by the quest name.
                        metaQuestData.Add(metaObjectName, questStateUtil(decorationData));
                    }
                }
            }

            // parse hatch quest data
            foreach (var hatchQuestData in sparkSave[@"entities"][@"CVillageMetaHatchQuest"].OfType<JProperty>())
            {
                // A missing cooldown reads as 0 seconds, so the hatch end time equals the save
                // time, or the fallback base date when the time block was unusable.
                if (FindMetaObjectName(hatchQuestData.Name, out var metaObjectName))
                {
                    // The cooldown is stored as seconds after the save time; for example 3600 with
                    // a save time of 10:00 gives a hatch end of 11:00.
                    var hatchEndTime = SaveReaderUtils.GetValue<int>(hatchQuestData, @"CooldownTime!Hatching", default);
                    // There is no ContainsKey check before this Add, unlike the quest loops. A
                    // second hatch entry mapping to the same name throws and fails the conversion.
                    metaHatchQuestData.Add(metaObjectName, new HatchQuestData()
                    {
                        HatchEndTime = date.AddSeconds(hatchEndTime),
                        State = questStateUtil(hatchQuestData)
                    });
                }
            }

            // parse owned decorations; selected decorations are already stored as owned
            foreach (var ownedDecoration in sparkSave[@"entities"][@"CVillageMetaDecoration"].OfType<JProperty>())
            {
                // Ownership is read only for names not already present, so the owned flag of a
                // selected decoration is never looked at.
                if (FindMetaObjectName(ownedDecoration.Name, out var metaObjectName))
                {
                    // Names already added as selected are skipped, which keeps them marked
                    // selected and avoids a duplicate-key exception from Add.
                    if (!metaDecorationData.ContainsKey(metaObjectName) &&
                        SaveReaderUtils.GetValue<bool>(ownedDecoration, @"Owned!Ownable", default))
                    {
                        // false here means owned but not selected. Entries whose owned flag is
                        // false or missing are not written at all.
                        metaDecorationData.Add(metaObjectName, false);
                    }
                }
            }

            // parse powerup data
            foreach (var powerupData in sparkSave[@"entities"][@"CSagaMetaLevelPowerUp"]
                .OfType<JProperty>().Concat(sparkSave[@"entities"][@"CSagaMetaEntryPowerUp"]
                    .OfType<JProperty>()))
            {
                // Level power-ups and entry power-ups are read as one sequence into the same map,
                // level ones first. An id appearing in both categories reaches Add twice and
                // throws.
                if (FindMetaObjectName(powerupData.Name, out var metaObjectName))
                {
                    // A missing count defaults to 1, and a missing New flag defaults to true,
                    // which makes EverSelected false.
                    var count = SaveReaderUtils.GetValue<int>(powerupData, @"Count", 1);
                    // A missing Locked key reads as false, so the power-up migrates as unlocked.
                    var locked = SaveReaderUtils.GetValue<bool>(powerupData, @"Locked", default);
                    // For example, New true gives EverSelected false, and New false gives
                    // EverSelected true.
                    var everSelected = !SaveReaderUtils.GetValue<bool>(powerupData, @"New", true);
                    metaPowerUpData.Add(metaObjectName, new PowerupData()
                    {
                        Count = count,
                        Locked = locked,
                        EverSelected = everSelected
                    });
                }
            }

            // parse skin data
            foreach (var skinData in sparkSave[@"entities"][@"CVillageMetaDragonSkin"].OfType<JProperty>())
            {
                if (FindMetaObjectName(skinData.Name, out var metaObjectName))
                {
                    // A skin with no lock entry counts as locked, and a locked skin is never
                    // reported as selected even if its pick flag is set.
                    var locked = SaveReaderUtils.GetValue<bool>(skinData, @"Locked!Lockable", true);
                    var selected = !locked && SaveReaderUtils.GetValue<bool>(skinData, @"Picked!Pickable", default);
                    metaSkinData.Add(metaObjectName, new SkinData()
                    {
                        m_locked = locked,
                        m_selected = selected
                    });
                }
            }

            // Default of 5 lives used when the energy entity or its count is missing.
            var initialEnergy = 5;
            // Both timers stay null unless a positive offset is read below. Null values are later
            // written into the lives record as JSON null.
            DateTime? unlimitedEnergyEndTime = null;
            DateTime? nextRefillTime = null;
            // parse energy
            try
            {
                // One try covers all three energy reads, so a missing later field keeps values
                // already read while leaving the rest at their defaults.
                initialEnergy = (int)sparkSave[@"entities"][@"CSagaMetaEnergy"][m_energyLivesGuid][@"Count"];
                // A missing key or a non-integer token makes the int cast throw, which ends the
                // energy block early. If that happens here, the lives count has already been read
                // but both timers stay null.
                var unlimitedEnergyEndTimeInt =
                    (int)sparkSave[@"entities"][@"CSagaMetaEnergy"][m_energyLivesGuid][
                        @"UnlimitedEnergyTime"];

                // Zero or negative offsets mean no active timer and leave the value null; for
                // example 600 gives the save time plus ten minutes.
                if (unlimitedEnergyEndTimeInt > 0)
                {
                    unlimitedEnergyEndTime = date.AddSeconds(unlimitedEnergyEndTimeInt);
                }

                var nextRefillTimeInt =
                    (int)sparkSave[@"entities"][@"CSagaMetaEnergy"][m_energyLivesGuid][@"RefillTime"];

                // For example, a RefillTime of 120 with a save time of 09:00:00 gives a next
                // refill at 09:02:00. A value of 0 leaves the refill time null.
                if (nextRefillTimeInt > 0)
                {
                    nextRefillTime = date.AddSeconds(nextRefillTimeInt);
                }
            }
            catch (Exception)
            {
                // ignored
            }


            // parse resource
            var initialCoin = 2000;

            // Coins keep the default of 2000 when the currency category, the coin record or its
            // quantity key is missing or not an integer. A present value replaces it unchanged.
            try
            {
                initialCoin = (int)sparkSave[@"entities"][@"CSagaMetaCurrency"][m_resCoinsGuid][@"Count!Quantity"];
            }
            catch (Exception)
            {
                // ignored
            }

            // Flames default to 0 and are read from the same currency category as coins, with
            // their own key and their own guard.
            var initialFlame = 0;
            try
            {
                initialFlame = (int)sparkSave[@"entities"][@"CSagaMetaCurrency"][m_resFlamesGuid][@"Count!Quantity"];
            }
            catch (Exception)
            {
                // ignored
            }

            // If the player category is missing, the loop throws into the catch and the name
            // written to preferences stays empty.
            var playerName = "";
            try
            {
                // The first player entry with a non-empty name wins; if none has one the name
                // stays empty.
                foreach (var metaPlayerData in
                    sparkSave[@"entities"][@"CSagaMetaPlayer"].OfType<JProperty>())
                {
                    playerName = SaveReaderUtils.GetValue<string>(metaPlayerData, @"Text!Name", "");
                    if (playerName.Length > 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }


            // The dragon loop has its own catch. If the category is missing or the loop fails
            // partway, the names collected so far are kept and the conversion still succeeds.
            try
            {
                foreach (var metaDragon in sparkSave[@"entities"][@"CVillageMetaDragon"]
                    .OfType<JProperty>())
                {
                    if (FindMetaObjectName(metaDragon.Name, out var metaObjectName))
                    {
                        var dragonName = SaveReaderUtils.GetValue<string>(metaDragon, @"Text!Name", "");
                        // Dragons with an empty name are left out, so only named dragons get an
                        // entry in the output.
                        if (dragonName.Length > 0)
                        {
                            // Add throws on a repeated name. That exception is caught by this
                            // block's catch, so it stops further dragon names from being collected
                            // without failing the file.
                            metaDragonName.Add(metaObjectName, dragonName);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // All categories share one flat object keyed by object name, so two categories
            // producing the same name would make Add throw; the table keeps the prefixes distinct.
            var jObj = new JObject();
            // Sections are added in this order: levels, quests, hatch quests, decorations,
            // power-ups, skins, resources, preferences, then dragons. JObject keeps insertion
            // order, so the written JSON follows the same order.
            foreach (var level in metaLevelData)
            {
                // FromObject writes the struct's public fields, so each level becomes an object
                // with m_finished and m_tries.
                jObj.Add(level.Key, JObject.FromObject(level.Value));
            }

            foreach (var quest in metaQuestData)
            {
                // The enum is written under "m_state" and "value__", the nested shape the loading
                // archive reads an enum from.
                jObj.Add(new JProperty(quest.Key,
                    new JObject(new JProperty(@"m_state",
                        new JObject(new JProperty(@"value__", quest.Value))))));
            }

            // Hatch quests use the same m_state nesting as quests, plus m_hatchEndTime holding the
            // computed DateTime as a date token.
            foreach (var hatchQuest in metaHatchQuestData)
            {
                jObj.Add(new JProperty(hatchQuest.Key,
                    new JObject(
                        new JProperty(@"m_hatchEndTime", hatchQuest.Value.HatchEndTime),
                        new JProperty(@"m_state",
                            new JObject(new JProperty(@"value__", hatchQuest.Value.State))))));
            }   

            foreach (var metaDecoration in metaDecorationData)
            {
                // Every migrated decoration is written as owned and built; only m_selected carries
                // the value from the old save.
                jObj.Add(new JProperty(metaDecoration.Key,
                    new JObject(new JProperty(@"m_owned", true),
                        new JProperty(@"m_selected", metaDecoration.Value),
                        new JProperty(@"m_highlighted", false),
                        new JProperty(@"m_built", true))));
            }

            // Builds a currency record with the given count and zero spent; power-ups and the
            // three resources all use this shape.
            Func<int, JObject> getCurrencyJson = (int count) => new JObject(new JProperty(@"_count", count),
                new JProperty(@"_spent", 0));

            // Each power-up uses the currency shape extended with its lock and selection flags.
            // For example, Count 3, Locked false and EverSelected true become _count 3, _spent 0,
            // m_locked false and m_everSelected true.
            foreach (var metaPowerUp in metaPowerUpData)
            {
                var addToPrev = getCurrencyJson(metaPowerUp.Value.Count);
                addToPrev.Add(@"m_locked", new JValue(metaPowerUp.Value.Locked));
                addToPrev.Add(@"m_everSelected", new JValue(metaPowerUp.Value.EverSelected));
                jObj.Add(metaPowerUp.Key, addToPrev);
            }

            foreach (var metaSkin in metaSkinData)
            {
                jObj.Add(metaSkin.Key, JObject.FromObject(metaSkin.Value));
            }

            // Lives use the currency shape plus the two timer fields. For example, five lives with
            // no active timers give _count 5, _spent 0 and both timers null.
            var candyLifeJObj = getCurrencyJson(initialEnergy);
            // Null timers are written as JSON null, which the loader must accept for both fields.
            candyLifeJObj.Add(@"m_unlimitedEnergyEndTime", unlimitedEnergyEndTime);
            candyLifeJObj.Add(@"m_nextRefillTime", nextRefillTime);

            // These keys are fixed names, so every converted save has lives, coins and flames
            // entries. If the old save lacked them, they carry the defaults 5, 2000 and 0.
            jObj.Add(@"Res_Lives", candyLifeJObj);
            jObj.Add(@"Res_Coins", getCurrencyJson(initialCoin));
            jObj.Add(@"Res_Flames", getCurrencyJson(initialFlame));
            // Preferences carry over only the player name. The last finished quest is null and the
            // lost-level series restarts at 0.
            jObj.Add(new JProperty(@"MetaPreferences", new JObject(new JProperty(@"m_playerName", playerName),
                new JProperty(@"m_lastFinishedQuest", null),
                new JProperty(@"m_levelsLostInSeries", 0))));


            foreach (var dragonName in metaDragonName)
            {
                // Dragon entries keep only the name; selection weight, point-of-interest data and
                // selection are reset.
                jObj.Add(new JProperty(dragonName.Key, new JObject(new JProperty(@"m_name", dragonName.Value),
                    new JProperty(@"m_selectionWeight", 0f), new JProperty(@"m_pointOfInterestGroupData", null),
                    new JProperty(@"m_selected", null))));
            }

            
            // Envelope expected by the loading archive: version headers, empty dynamic and
            // components sections, with the converted objects under "data".
            var unitySave = new JObject(new JProperty(@"_archive_version",
                new JObject(new JProperty(@"major", 0), new JProperty(@"minor", 0), new JProperty(@"patch", 0))),
                new JProperty(@"_save_format", new JObject(new JProperty(@"major", 1),
                    new JProperty(@"minor", 0), new JProperty(@"patch", 0))),
                new JProperty(@"dynamic", new JArray()), new JProperty(@"components", new JObject()));
            
            // Added after the envelope is built, so data is the last property of the root object.
            unitySave.Add(@"data", jObj);
            // JToken.ToString writes indented JSON. The ref parameter is overwritten only here, on
            // the success path.
            saveJson = unitySave.ToString();
            return true;
        }
        catch (Exception e)
        {
            // Any conversion failure is logged and returned as false, so the caller can try the
            // backup file.
            Debug.LogError("Convert spark save error, ConvertSparkSaveToUnitySave: " + e);
            return false;
        }
    }

    /// <summary>
    /// The field names are serialised as-is by JObject.FromObject and become the keys in the new
    /// save.
    /// </summary>
    internal struct LevelData
    {
        public bool m_finished;
        public int m_tries;
    }

    /// <summary>
    /// Not serialised with FromObject; its two fields are written by hand under m_hatchEndTime and
    /// m_state, so renaming them does not change the output keys.
    /// </summary>
    internal struct HatchQuestData
    {
        public DateTime HatchEndTime;
        public QuestState State;
    }

    /// <summary>
    /// Read field by field when the output is built, so these names never appear in the new save.
    /// Count becomes _count, and the two flags become m_locked and m_everSelected.
    /// </summary>
    internal struct PowerupData
    {
        public int Count;
        public bool Locked;
        public bool EverSelected;
    }

    /// <summary>
    /// The field names are serialised as-is by JObject.FromObject and become the keys in the new
    /// save.
    /// </summary>
    internal struct SkinData
    {
        public bool m_locked;
        public bool m_selected;
    }
}
