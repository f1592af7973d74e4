/*
 * Drives the carrier integration helpers against one-shot HTTP listeners and checks both what was
 * sent (path, headers, form or JSON body, signatures) and how the canned answer was mapped into
 * track rows, label URLs or return values. Each test starts its listener before calling the helper
 * and then reads request.Result, which waits until the helper has sent its request. Helpers with
 * static endpoint or key fields are pointed at the listener and restored in finally. The others
 * rely on fixed ports that must match the test configuration. Where a helper goes on to the
 * database, the test expects the exception the missing server raises, which also fixes the order
 * of the steps before it.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Universal_cashier_demo.Service;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Carrier integrations: each call goes to a listener on this machine that answers with a
    /// response written by hand in the carrier's format.
    /// </summary>
    public class CarriersTests
    {
        /// <summary>Serves one request with the given body on a free port; returns the base address and the request seen.</summary>
        private static (string url, Task<(NameValueCollection headers, string pathAndQuery, string body)> request) Serve(string response)
        {
            // Binding to port 0 makes the OS choose a free port; the probe is stopped at once so
            // LocalService can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // LocalEndpoint is an EndPoint, so it is cast to IPEndPoint to read the port that was
            // assigned.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = $"http://127.0.0.1:{port}";
            // The listener prefix gets a trailing slash, while the returned base URL has none, so
            // callers append their own paths.
            return (url, LocalService.Serve(url + "/", response));
        }

        [Fact]
        public void CashierRequestIsEncryptedAndSignedForTheKeysInTheConfig()
        {
            // an SM2 key, its certificate and a PKCS#12 file where the config's relative paths point
            var gen = new ECKeyPairGenerator();
            // Generates the key pair on the SM2 curve, so the certificate and PKCS#12 entry below
            // carry a key the helper can use for SM2 encryption and signing.
            gen.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, new SecureRandom()));
            var keys = gen.GenerateKeyPair();
            var certGen = new X509V3CertificateGenerator();
            certGen.SetSerialNumber(BigInteger.One);
            certGen.SetIssuerDN(new X509Name("CN=cashier"));
            certGen.SetSubjectDN(new X509Name("CN=cashier"));
            certGen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certGen.SetPublicKey(keys.Public);
            // Self-signed with SM3WITHSM2 by its own private key, valid one day either side of
            // now, so the test does not depend on the clock beyond that window.
            var cert = certGen.Generate(new Asn1SignatureFactory("SM3WITHSM2", keys.Private));
            File.WriteAllBytes("hlb-test.cer", cert.GetEncoded());
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("cashier", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(cert) });
            // The PKCS#12 password must match the one in the test configuration, or the helper
            // cannot open the file.
            using (var pfx = File.Create("hlb-test.p12")) store.Save(pfx, "pfx-test".ToCharArray(), new SecureRandom());

            // Convert returns the outgoing request as a JSON string, which is parsed to read its
            // fields.
            var sent = JObject.Parse(RequestDataHandle.Convert("{\"amount\":\"12.50\"}"));

            Assert.Equal("C-TEST", (string)sent["customerNumber"]);
            Assert.Equal("SM3WITHSM2", (string)sent["signType"]);
            // C1C3C2 must match the layout the helper produced, or decryption fails; the private
            // key recovers the SM4 key that was sent encrypted in encryptionKey.
            var sm2 = new SM2Engine(SM2Engine.Mode.C1C3C2);
            sm2.Init(false, keys.Private);
            byte[] encryptionKey = Convert.FromBase64String((string)sent["encryptionKey"]);
            byte[] secretKey = sm2.ProcessBlock(encryptionKey, 0, encryptionKey.Length);
            var sm4 = new PaddedBufferedBlockCipher(new CbcBlockCipher(new SM4Engine()), new Pkcs7Padding());
            // The data is decrypted with SM4-CBC, PKCS#7 padding and the helper's own public iv,
            // and it must give back the original JSON exactly.
            sm4.Init(false, new ParametersWithIV(new KeyParameter(secretKey), Convert.FromBase64String(RequestDataHandle.iv)));
            Assert.Equal("{\"amount\":\"12.50\"}", Encoding.UTF8.GetString(sm4.DoFinal(Convert.FromBase64String((string)sent["data"]))));
            var verifier = new SM2Signer();
            // The verifier must use the same SM2 user ID that went into the signer's digest, or a
            // valid signature fails to verify.
            verifier.Init(false, new ParametersWithID(keys.Public, Encoding.UTF8.GetBytes("1234567812345678")));
            // The signature covers the UTF-8 bytes of the Base64 ciphertext string in "data", not
            // the plaintext.
            byte[] signed = Encoding.UTF8.GetBytes((string)sent["data"]);
            verifier.BlockUpdate(signed, 0, signed.Length);
            Assert.True(verifier.VerifySignature(Convert.FromBase64String((string)sent["sign"])));
        }

        [Fact]
        public void HuaLeiTrackIsReadFromItsTrackDetails()
        {
            // The answer is a JSON array whose first element holds the data, and each trackDetails
            // entry becomes one row.
            var (url, request) = Serve("[{\"ack\":\"true\",\"data\":[{\"trackDetails\":[{\"track_content\":\"派送中\",\"track_location\":\"Bangkok\",\"track_date\":\"2026-01-02 10:00:00\"}]}]}]");
            var tracks = YellowDuckDALHelper.HuaLeiGetTrack(url, "HL1");
            // The tracking number is sent as a documentCode query string on a fixed path under the
            // given base URL.
            Assert.Equal("/selectTrack.htm?documentCode=HL1", request.Result.pathAndQuery);
            var track = Assert.Single(tracks);
            // The mapped name keeps a trailing space, so the comparison must include it.
            Assert.Equal("派送中 ", track.TrackName);
            Assert.Equal("Bangkok", track.Location);
            Assert.Equal("2026-01-02 10:00:00", track.CreateDate);
        }

        [Fact]
        public void YuTengTrackUsesTheDockingCredentials()
        {
            var (url, request) = Serve("{\"code\":1,\"data\":{\"details\":[{\"guiji\":\"Delivered\",\"zztm\":\"2026-01-03 08:00:00\"}]}}");
            // Only OtherKey (as factno) and AppToken (as appkey) are checked in the body; AppKey
            // and AppSecret are set but not asserted.
            var docking = new DockingConfigurationModel { QueryTrackUrl = url + "/", OtherKey = "F1", AppKey = "S1", AppSecret = "P1", AppToken = "K1" };
            var tracks = YuTengDALHelper.QueryYuTengTrack("YT1", docking);
            // The tracking path is appended to QueryTrackUrl, which ends with a slash here.
            Assert.Equal("/api/v1/common/tracking", request.Result.pathAndQuery);
            var sent = JObject.Parse(request.Result.body);
            Assert.Equal("F1", (string)sent["factno"]);
            Assert.Equal("K1", (string)sent["appkey"]);
            Assert.Equal("YT1", (string)sent["mailno_list"][0]);
            var track = Assert.Single(tracks);
            Assert.Equal("Delivered ", track.TrackName);
            Assert.Equal("2026-01-03 08:00:00", track.CreateDate);
        }

        [Fact]
        public void JygjexpTrackTakesThePodImagesOnTheLastEvent()
        {
            // Two listeners on separate free ports capture the track query and the POD query
            // separately.
            var (trackUrl, track) = Serve("{\"code\":1,\"message\":\"success\",\"data\":[{\"fromDetail\":[{\"pathInfo\":\"Picked up\",\"pathTime\":\"2026-01-04 08:00:00\"},{\"pathInfo\":\"Delivered\",\"pathTime\":\"2026-01-05 09:00:00\"}]}]}");
            var (podUrl, pod) = Serve("{\"code\":1,\"message\":\"success\",\"data\":{\"images\":[\"http://127.0.0.1/p1.jpg\"]}}");
            // OrderUrl is a static field, so it is saved and restored in finally to keep other
            // tests unaffected.
            string saved = JygjexpDALHelper.OrderUrl;
            JygjexpDALHelper.OrderUrl = podUrl + "/";
            try
            {
                // The tracking number contains a space on purpose.
                var tracks = JygjexpDALHelper.QueryJygjexpTrack(new JygjexpWayBillModel { TrackNo = "JY 1" },
                    new JygjexpWayBill { code = "C1", key = "K1" }, new DockingConfigurationModel { QueryTrackUrl = trackUrl + "/track" });
                // The space is removed before sending, and the number is posted as a one-element
                // JSON array.
                Assert.Equal("[\"JY1\"]", track.Result.body);
                Assert.Equal("/outerApi/findPod", pod.Result.pathAndQuery);
                // Both events are kept, but only the last one gets the POD images, so the earlier
                // row has no SignForPhoto at all.
                Assert.Equal(2, tracks.Count);
                Assert.Null(tracks[0].SignForPhoto);
                Assert.Equal("Delivered", tracks[1].TrackName);
                Assert.Equal("http://127.0.0.1/p1.jpg", Assert.Single(tracks[1].SignForPhoto).ImageUri);
            }
            finally { JygjexpDALHelper.OrderUrl = saved; }
        }

        [Fact]
        public void NinjavanTrackReceiveReturnsFalseWhenTheDatabaseFails()
        {
            // A database failure becomes a false return instead of an exception.
            Assert.False(NinjavanDALHelper.Ninjavan_TrackReceive(new Track_ReceiveModel { shipper_order_ref_no = "W1-2", status = "Delivered", timestamp = "2026-01-05 09:00:00" }));
        }

        [Fact]
        public void XzhTrackReadsTheShipmentTraces()
        {
            var (url, request) = Serve("{\"data\":{\"shipment\":{\"traces\":[{\"info\":\"Arrived\",\"time\":\"2026-01-06 07:30:00\"}]}}}");
            // Arguments are the tracking number, the marks, the base URL and a token; the marks
            // are copied onto every returned row.
            var tracks = XZHDALHelper.NewWisdomTrack("XZ1", "M1", url + "/", "T1");
            Assert.Equal("/api/v5/shipment/get_tracking", request.Result.pathAndQuery);
            Assert.Equal("XZ1", (string)JObject.Parse(request.Result.body)["shipment"]["shipment_id"]);
            var track = Assert.Single(tracks);
            Assert.Equal("Arrived", track.TrackName);
            Assert.Equal("2026-01-06 07:30:00", track.CreateDate);
            Assert.Equal("M1", track.Marks);
        }

        [Fact]
        public void SuNiaoTrackIsSignedWithTheProductionKey()
        {
            var (url, request) = Serve("{\"success\":true,\"data\":[]}");
            // All four static settings are saved together and restored in finally, because the
            // helper reads them directly.
            string[] saved = { SuNiaoDALHelper.SuNiaoWebApiUrl, SuNiaoDALHelper.SuNiaoCusID, SuNiaoDALHelper.SuNiaoKey, SuNiaoDALHelper.SuNiaoKey_CS };
            SuNiaoDALHelper.SuNiaoWebApiUrl = url + "/";
            SuNiaoDALHelper.SuNiaoCusID = "C1";
            SuNiaoDALHelper.SuNiaoKey = "PK";
            SuNiaoDALHelper.SuNiaoKey_CS = "TK";
            try
            {
                // An empty "data" array gives an empty list.
                Assert.Empty(SuNiaoDALHelper.QueryOrderTracking(new WayBillModel { Id = 1, TrackNO = "SN1" }));
            }
            finally
            {
                SuNiaoDALHelper.SuNiaoWebApiUrl = saved[0]; SuNiaoDALHelper.SuNiaoCusID = saved[1];
                SuNiaoDALHelper.SuNiaoKey = saved[2]; SuNiaoDALHelper.SuNiaoKey_CS = saved[3];
            }
            Assert.Equal("/order/track", request.Result.pathAndQuery);
            // dataDigest is the lower-case hex MD5 of the production key followed by the JSON
            // array of tracking numbers, for example "PK" + ["SN1"]; the test key "TK" must not be
            // used.
            using (var md5 = MD5.Create())
                Assert.Equal(string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("PK[\"SN1\"]")).Select(b => b.ToString("x2"))), (string)JObject.Parse(request.Result.body)["dataDigest"]);
        }

        [Fact]
        public void FlashExpressRoutesAreReadOnlyWhenTheCodeIsOne()
        {
            // A code of 1 makes the helper read "data", so one empty object gives one route.
            var request = LocalService.Serve("http://127.0.0.1:18733/", "{\"code\":1,\"message\":\"success\",\"data\":[{}]}");
            Assert.Single(FlashExpressDALHelper.QueryRoutesBatch("P1"));
            Assert.Equal("/open/v1/orders/routesBatch", request.Result.pathAndQuery);
            // The parcel number is sent as a form field named pnos.
            Assert.Contains("pnos=P1", request.Result.body);
            // The first listener has already served its one request, so the same port can be
            // reused for the second answer.
            request = LocalService.Serve("http://127.0.0.1:18733/", "{\"code\":1002,\"message\":\"sign error\"}");
            // Any code other than 1 gives null, and "data" is not read.
            Assert.Null(FlashExpressDALHelper.QueryRoutesBatch("P1"));
        }

        [Fact]
        public void BestIncPushAndLabelCheckTheWaybillThenReachTheDatabase()
        {
            var session = new UserSession { UserId = 1, LoginCompany = "TEST" };
            // Both checks run before any query: a missing carrier code and a missing waybill
            // number each raise their own message.
            Assert.Equal("数据异常，必须传入物流商代码！", Assert.Throws<Exception>(() => BestIncDALHelper.QueryWayBillFromBestInc(new BestIncWayBillModel())).Message);
            Assert.Equal("请传入需要推送的运单号", Assert.Throws<Exception>(() => BestIncDALHelper.CheckWaybill(new WayBillModel())).Message);
            // With valid input the batch create and the label call both go first to the database.
            Assert.ThrowsAny<SqlException>(() => BestIncDALHelper.BatchCreateOrder(new BestIncWayBillModel { Id = 1 }, session));
            Assert.ThrowsAny<SqlException>(() => BestIncDALHelper.BatchGetOrderLabel(new BestIncWayBillModel { Id = 1 }, session));
        }

        [Fact]
        public void BestIncTracksAreSignedAndRead()
        {
            var request = LocalService.Serve("http://127.0.0.1:18753/", "{\"result\":true,\"traceLogs\":[{\"packageStatusCode\":\"SIGN\",\"statusCodeDesc\":\"Delivered\",\"currentCity\":\"SG\",\"operateTime\":\"2026-01-02 10:00:00\"}]}");
            var track = Assert.Single(BestIncDALHelper.QueryBestIncTrack("B1"));
            string bizData = "{\"locale\":\"en-US\",\"billCodes\":{\"code\":[{\"billCode\":\"B1\"}]}}";
            // The body is sent as a plain, unencoded form; the sign comes from MakeMd5Sign over
            // bizData with the partner key, and both "pk" and "P1" must match the test
            // configuration.
            Assert.Equal("serviceType=KD_TRACE_QUERY&bizData=" + bizData + "&sign=" + BestIncDALHelper.MakeMd5Sign(bizData, "pk") + "&partnerID=P1", request.Result.body);
            // The status code becomes the name with a trailing space, and the English description
            // becomes TrackEnName.
            Assert.Equal("SIGN ", track.TrackName);
            Assert.Equal("Delivered", track.TrackEnName);
            Assert.Equal("SG", track.Location);
            Assert.Equal("2026-01-02 10:00:00", track.CreateDate);
        }

        [Fact]
        public void BestIncNestedTracksTakeMillisecondTimes()
        {
            // operateTime arrives as milliseconds since the Unix epoch, not as text.
            var request = LocalService.Serve("http://127.0.0.1:18753/", "{\"result\":true,\"traceLogs\":[{\"traces\":{\"trace\":[{\"remark\":\"Out\",\"currentCity\":\"SG\",\"operateTime\":1767348000000}]}}]}");
            var track = Assert.Single(BestIncDALHelper.QueryBestIncTrack_XH("B1"));
            // This query converts the instant to the machine's local zone, so the expected value
            // is built the same way and the test passes in any zone.
            Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), track.CreateDate);
            // the DGJ query: seconds shifted by eight hours
            request = LocalService.Serve("http://127.0.0.1:18754/", "{\"result\":true,\"traceLogs\":[{\"traces\":{\"trace\":[{\"cnName\":\"派送\",\"statusCodeDesc\":\"Out\",\"operateTime\":1767348000000}]}}]}");
            // The DGJ query adds a fixed eight hours to UTC, so 10:00 UTC becomes 18:00 whatever
            // the machine's zone; its bill codes are sent as plain strings instead of objects.
            track = Assert.Single(BestIncDALHelper.QueryBestIncTrack_DGJ("B1"));
            Assert.StartsWith("serviceType=KD_TRACE_QUERY_GW&bizData={\"locale\":\"en-US\",\"billCodes\":{\"code\":[\"B1\"]}}", request.Result.body);
            Assert.Equal("派送 ", track.TrackName);
            Assert.Equal("2026-01-02 18:00:00", track.CreateDate);
        }

        [Fact]
        public void ExternalTokenMustHoldTheCustomerTokenAndThePassword()
        {
            // A token without "&" is rejected before any lookup; "T1&P1" splits into customer
            // token and password and goes on to the database.
            Assert.Equal("Token有误", ExternalDALHelper.ProvingToken(new BaseModel { Token = "T1" }));
            Assert.ThrowsAny<SqlException>(() => ExternalDALHelper.ProvingToken(new BaseModel { Token = "T1&P1" }));
        }

        [Fact]
        public void ExternalSwitchStopsAtTheDatabase()
        {
            // The switch goes straight to the database, with no validation first.
            Assert.ThrowsAny<SqlException>(() => ExternalDALHelper.OpenSwitch(new CustomerModel { Id = 1, IsLock = "0" }));
        }

        [Fact]
        public void ExternalWaybillChecksItsFieldsBeforeTheCodeLookups()
        {
            // Every required field except Marks is set, so the marks check is the one that fails.
            var waybill = new V_WayBillModel { GoodsName = "G", Consignees = "C", Tel = "1", Address = "A", Postcode = "P", GoodsNatureNumber = "N" };
            Assert.Equal("唛头必须传入值", Assert.Throws<Exception>(() => ExternalDALHelper.AddWayBillByExternal(new UserSession { UserId = 1 }, waybill)).Message);
            waybill.Marks = "M";
            // Once Marks is set the field checks pass and the next step is a database lookup.
            Assert.ThrowsAny<SqlException>(() => ExternalDALHelper.AddWayBillByExternal(new UserSession { UserId = 1 }, waybill));
        }

        [Fact]
        public void ExternalDiPaiOrderForecastStopsAtTheRepeatCheck()
        {
            // With a number present the first step is the duplicate-number query.
            Assert.ThrowsAny<SqlException>(() => ExternalDALHelper.ReceiveAddDiPaiOrder(new UserSession { UserId = 1 }, new DiPaiOrderModel { Number = "D1" }));
        }

        [Fact]
        public void DpePushStopsAtTheDatabase()
        {
            // Assert.Throws needs exactly Exception, so the push wraps its database failure
            // instead of letting SqlException through.
            Assert.Throws<Exception>(() => DPEDALHelper.DPEPush(new DPEModel { ids = "1" }));
        }

        [Fact]
        public void DpeLabelLogsInWithTheAccountThenAsksForTheWaybill()
        {
            // Two listeners share the port under different path prefixes, so the login request and
            // the label request are captured separately.
            var login = LocalService.Serve("http://127.0.0.1:18760/", "{\"token\":\"TK\"}");
            var label = LocalService.Serve("http://127.0.0.1:18760/getWaybillPdfService.php/", "{\"result\":[{\"code\":1,\"url\":\"http://127.0.0.1/l.pdf\"}]}");
            // Print logs in, asks for the label, and only then fails when it records the result in
            // the database.
            Assert.ThrowsAny<SqlException>(() => DPEDALHelper.Print(new DPEModel { TrackNo = "DP1", FTRACKNO = "DP1" }));
            Assert.Equal("/LoginService.php", login.Result.pathAndQuery);
            var account = JObject.Parse(login.Result.body);
            // The account values come from the test configuration.
            Assert.Equal("U1", (string)account["UserNo"]);
            Assert.Equal("P1", (string)account["Password"]);
            var sent = JObject.Parse(label.Result.body);
            Assert.Equal("TK", (string)sent["Token"]);
            Assert.Equal("U1", (string)sent["UserNo"]);
            // The label request asks for no logo and lists the waybill number as the first
            // WayBillData entry.
            Assert.False((bool)sent["Logo"]);
            Assert.Equal("DP1", (string)sent["WayBillData"][0]["WayBillNo"]);
        }

        [Fact]
        public void FbLabelIsAskedForTheWaybillsTrackingNumber()
        {
            var (url, login) = Serve("{\"token\":\"TK\"}");
            // The label listener sits under the login listener's base URL, so both share the free
            // port.
            var label = LocalService.Serve(url + "/getWaybillPdfService.php/", "{\"result\":[{\"code\":1,\"url\":\"http://127.0.0.1/f.pdf\"}]}");
            string postUrl = FBDALHelper.FBPostUrl;
            // FBPostUrl is static and is restored in finally.
            FBDALHelper.FBPostUrl = url + "/";
            try
            {
                Assert.ThrowsAny<SqlException>(() => FBDALHelper.Print(new FBModel { FTRACKNO = "FB1" }));
            }
            finally { FBDALHelper.FBPostUrl = postUrl; }
            Assert.Equal("/LoginService.php", login.Result.pathAndQuery);
            Assert.Equal("FB1", (string)JObject.Parse(label.Result.body)["WayBillData"][0]["WayBillNo"]);
        }

        [Fact]
        public void DpeTrackKeepsTheStatusAndTimeOfEachTrack()
        {
            // The answer is XML, and each TRACK element becomes one row taking its status and
            // date-time as given.
            var request = LocalService.Serve("http://127.0.0.1:18761/", "<TRACKS><TRACK><AWB>DP1</AWB><Location>HK</Location><TrackDateTime>2026-01-07 10:00</TrackDateTime><TrackStatus>Departed</TrackStatus></TRACK></TRACKS>");
            var track = Assert.Single(DPEDALHelper.DPETrack("DP1"));
            // The query body sends the number in a CN element.
            Assert.Contains("<CN>DP1</CN>", request.Result.body);
            Assert.Equal("Departed", track.TrackName);
            Assert.Equal("2026-01-07 10:00", track.CreateDate);
        }

        [Fact]
        public void JtTrackIsAskedForUnderTheConfiguredCompany()
        {
            var request = LocalService.Serve("http://127.0.0.1:18775/", "{\"responseitems\":{\"data\":[{\"details\":[{\"scanstatus\":\"Delivered\"}]}]}}");
            // The details array is returned as its raw JSON text, not mapped into rows.
            Assert.Equal("[{\"scanstatus\":\"Delivered\"}]", JTAPIDALHelper.GetTrackingInfo(new UserSession(), "JT1"));
            // The company id is sent as a form field, and its value comes from the test
            // configuration.
            Assert.Equal("EC1", ReadForm(request.Result.body)["eccompanyid"]);
        }

        /// <summary>The fields of a url-encoded form (System.Web's runtime started first: see MonoWebConfig).</summary>
        private static NameValueCollection ReadForm(string form)
        {
            // The System.Web runtime is prepared before ParseQueryString is used.
            MonoWebConfig.Keep();
            return HttpUtility.ParseQueryString(form);
        }

        /// <summary>WanLiFu's signature: MD5 (upper case) of the secret, each name and value sorted by name, and the secret.</summary>
        private static void AssertWanLiFuSigned(string form, string secret)
        {
            var sent = ReadForm(form);
            // Sorting is ordinal and "sign" itself is left out; for fields b=2 and a=1 with secret
            // S the plain text is "Sa1b2S".
            string plain = secret + string.Concat(sent.AllKeys.Where(k => k != "sign").OrderBy(k => k, StringComparer.Ordinal).Select(k => k + sent[k])) + secret;
            using (var md5 = MD5.Create())
                Assert.Equal(string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(plain)).Select(b => b.ToString("X2"))), sent["sign"]);
        }

        [Fact]
        public void WanLiFuPushStopsAtTheDatabase()
        {
            // The push wraps its database failure as a plain Exception.
            Assert.Throws<Exception>(() => WanLiFuDALHelper.WanLiFuPush(new WanLiFuModel { ids = "1" }));
        }

        [Fact]
        public void WanLiFuLabelIsAskedWithTheTokenInASignedForm()
        {
            // The token and the label are served on the same port under different prefixes.
            var token = LocalService.Serve("http://127.0.0.1:18762/", "{\"result_code\":0,\"message\":\"ok\",\"body\":{\"accessToken\":\"TK\"}}");
            var label = LocalService.Serve("http://127.0.0.1:18762/ois/", "{\"result_code\":0,\"message\":\"label ready\",\"body\":{\"labelUrl\":\"http://127.0.0.1/w.pdf\"}}");
            // the label is there, so the print count is updated: the database is not
            var ex = Assert.Throws<Exception>(() => WanLiFuDALHelper.Print(new WanLiFuModel { FTRACKNO = "W1" }));
            // The message is not the carrier's, which shows the failure came from the later
            // database step and not from the label answer.
            Assert.NotEqual("label ready", ex.Message);
            // The token path is asserted exactly as the helper sends it, including the double
            // slash.
            Assert.Equal("//auth/access/token", token.Result.pathAndQuery);
            Assert.Equal("/ois/order/getLabel", label.Result.pathAndQuery);
            var sent = ReadForm(label.Result.body);
            Assert.Equal("TK", sent["token"]);
            Assert.Equal("K1", sent["appKey"]);
            Assert.Equal("slnkda", sent["code"]);
            Assert.Equal("LABEL", sent["printType"]);
            Assert.Equal("W1", sent["orderId"]);
            // Both the token request and the label request must carry a valid signature made with
            // the configured secret.
            AssertWanLiFuSigned(token.Result.body, "S1");
            AssertWanLiFuSigned(label.Result.body, "S1");
        }

        [Fact]
        public void WanLiFuTrackUsesTheDockingKeysAndReadsThePodList()
        {
            var token = LocalService.Serve("http://127.0.0.1:18763/", "{\"result_code\":0,\"body\":{\"accessToken\":\"TK2\"}}");
            var track = LocalService.Serve("http://127.0.0.1:18763/tms/", "{\"result_code\":0,\"body\":[{\"podInfoDTOList\":[{\"scanStation\":\"HK\",\"remark\":\"Departed\",\"scanTime\":\"2026-01-08 09:00:00\"}]}]}");
            // Here the keys and the base URL come from the docking model instead of the
            // configuration.
            var tracks = WanLiFuDALHelper.WanLiFuTrack("W2", new DockingConfigurationModel { QueryTrackUrl = "http://127.0.0.1:18763/", AppKey = "K2", AppSecret = "S2" });
            var sent = ReadForm(track.Result.body);
            Assert.Equal("K2", sent["appKey"]);
            Assert.Equal("TK2", sent["token"]);
            // The tracking number travels inside a JSON string in the body1 form field.
            Assert.Equal("W2", (string)JObject.Parse(sent["body1"])["noList"]);
            AssertWanLiFuSigned(track.Result.body, "S2");
            var item = Assert.Single(tracks);
            // The name is built as the station in brackets, the remark, and a trailing space.
            Assert.Equal("【HK】 Departed ", item.TrackName);
            Assert.Equal("2026-01-08 09:00:00", item.CreateDate);
        }

        [Fact]
        public void WanLiFuProductListIsTheCarriersAnswer()
        {
            var token = LocalService.Serve("http://127.0.0.1:18762/", "{\"result_code\":0,\"body\":{\"accessToken\":\"TK\"}}");
            var list = LocalService.Serve("http://127.0.0.1:18762/ois/", "{\"result_code\":0,\"message\":\"ok\",\"body\":[{\"productCode\":\"P1\"}]}");
            // The helper returns the parsed answer as an object, so it is cast to Root to read it.
            var root = (Root)WanLiFuDALHelper.GetProductList(new WanLiFuModel());
            Assert.Equal("/ois/order/getProductList", list.Result.pathAndQuery);
            Assert.Equal(0, root.result_code);
            Assert.Equal("P1", (string)root.body[0].productCode);
        }

        [Fact]
        public void WanLiFuRefusedTokenStopsTheCall()
        {
            var token = LocalService.Serve("http://127.0.0.1:18762/", "{\"result_code\":1,\"message\":\"appKey error\"}");
            // A result_code other than 0 on the token call throws the carrier's message, and the
            // product list is never asked for.
            Assert.Equal("appKey error", Assert.Throws<Exception>(() => WanLiFuDALHelper.GetProductList(new WanLiFuModel())).Message);
            Assert.Equal("//auth/access/token", token.Result.pathAndQuery);
        }

        [Fact]
        public void BadatongLabelIsAskedAtTheFilesPathForTheTrackingNumber()
        {
            var (url, request) = Serve("{\"statusCode\":200,\"data\":[{\"code\":200,\"fileList\":[{\"url\":\"http://127.0.0.1/b.pdf\"}]}]}");
            string orderUrl = BadatongDALHelper.OrderUrl;
            // This OrderUrl is set without a trailing slash, and the request still arrives at
            // "/files".
            BadatongDALHelper.OrderUrl = url;
            try
            {
                Assert.Equal("http://127.0.0.1/b.pdf", BadatongDALHelper.BatchGetOrderLabel(new BadatongWayBillModel { TrackNo = "BD1" }, new UserSession { UserId = 1 }));
            }
            finally { BadatongDALHelper.OrderUrl = orderUrl; }
            Assert.Equal("/files", request.Result.pathAndQuery);
            // The label is requested by the waybill's TrackNo as the first form field.
            Assert.StartsWith("keHuDanHaoList=BD1&", request.Result.body);
        }

        [Fact]
        public void BsdexpLabelIsAskedForTheWaybillsOwnNumber()
        {
            var (url, request) = Serve("{\"statusCode\":200,\"data\":[{\"code\":200,\"fileList\":[{\"url\":\"http://127.0.0.1/s.pdf\"}]}]}");
            string orderUrl = BsdexpDALHelper.OrderUrl;
            // Unlike the previous helper, this OrderUrl is given with a trailing slash.
            BsdexpDALHelper.OrderUrl = url + "/";
            try
            {
                Assert.Equal("http://127.0.0.1/s.pdf", BsdexpDALHelper.BatchGetOrderLabel(new BsdexpWayBillModel { Number = "BS1", ChannelAccount = "K1" }, new UserSession { UserId = 1 }));
            }
            finally { BsdexpDALHelper.OrderUrl = orderUrl; }
            // ChannelAccount is sent as a Bearer token, and the label is requested by the
            // waybill's Number.
            Assert.Equal("Bearer K1", request.Result.headers["Authorization"]);
            Assert.StartsWith("keHuDanHaoList=BS1&", request.Result.body);
        }

        [Fact]
        public void MyGdexLabelErrorIsNoLabel()
        {
            var (url, request) = Serve("{\"s\":\"fail\",\"e\":\"consignment not found\"}");
            string saved = myGDEXDALHelper.url;
            myGDEXDALHelper.url = url + "/";
            try
            {
                // An "s" of "fail" gives an empty string instead of an exception.
                Assert.Equal("", myGDEXDALHelper.GetSmallLabelFile_Single("GD1"));
            }
            finally { myGDEXDALHelper.url = saved; }
            // The consignment number is posted as a one-element JSON array.
            Assert.Equal("[\"GD1\"]", request.Result.body);
        }

        [Fact]
        public void WelmeVia_qr_code_and_sales_list_start_at_the_database()
        {
            // Exactly SqlException is expected, which shows the first step is the database query,
            // with no wrapping.
            Assert.Throws<SqlException>(() => WelmeViaDALHelper.QueryTeachs());
            // the company's mini-program app is read before the fixed WeChat address is called
            Assert.Throws<SqlException>(() => WelmeViaDALHelper.GetWxQRCode(5, "T"));
            // the coupon picture is drawn on a frame kept at a fixed desktop path
            Assert.ThrowsAny<FileNotFoundException>(() => WelmeViaDALHelper.PingTu("T"));
        }
    }
}
