/*
 * Serves a web API endpoint that reports configuration state. The GET returns a fixed one-item
 * list. The POST opens the ICQ wrapper, reads its configuration entries and several PAT values
 * from Program, and packs them into a ConfigResult. Each POST pairs ICQ_InitWrapper with
 * ICQ_UninitWrapper, and any exception becomes a result with success false rather than
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Net.Http;
using BrideRo;
using BrideRo.Classes;


namespace ICQClient.Controllers
{
    public class ConfigController : ApiController
    {
        // GET: api/Config
        public IEnumerable<string> Get()
        {
            return new string[] { "Config" };
        }

        public class SimpleModel
        {
            public string pat_path { get; set; }
        }

        /// <summary>
        /// Response body for Post. Each ID and date pair holds either a value from the wrapper's
        /// configuration entries or placeholder text.
        /// </summary>
        public class ConfigResult
        {
            public string message { get; set; }

            public bool success { get; set; }

            public string configBaseID { get; set; }
            public string configBaseDate { get; set; }
            public string configOvrID { get; set; }
            public string configOvrDate { get; set; }
            public string updaterHTTP { get; set; }
            public int activePATConfig { get; set; }
            public int activePATStatus { get; set; }
            public string activePATName { get; set; }
            public string defaultPATRoot { get; set; }
        }

        // POST: api/Config
        public ConfigResult Post([FromBody]SimpleModel value)
        {
            ConfigResult model = new ConfigResult();

            ICQWrapper wrap = null;

            ICQResult wrap_res = null;

            IList<ICQResultInfo> patConfigsInfo;

            ICQResultInfo config;

            List<string> PATLogs = new List<string>();
            // Placeholders are kept when an entry is missing or its crc or date is null or empty.
            string unknId = "----";
            string unknDate = "Non caricata";


            try
            {
                wrap = Program.ICQ_InitWrapper();

                // A nonzero return code counts as failure, and the thrown message reaches
                // model.message through the catch.
                if (wrap.GetConfig(ref wrap_res) != 0)
                    throw new Exception("Impossibile ricavare configurazione del PAT");
                patConfigsInfo = wrap_res.configs_Info;

                // Defaults are set before the Count checks, so a list with zero or one entry still
                // yields placeholders for the absent base and override.
                model.configBaseID = unknId;
                model.configBaseDate = unknDate;
                model.configOvrID = unknId;
                model.configOvrDate = unknDate;

                if (patConfigsInfo.Count > 0)
                {
                    // Entry 0 is read as the base configuration and entry 1 as the override; any
                    // further entries are ignored.
                    config = patConfigsInfo[0];
                    if (!String.IsNullOrEmpty(config.crc))
                        model.configBaseID = config.crc;
                    if (!String.IsNullOrEmpty(config.date))
                        model.configBaseDate = config.date;
                }

                if (patConfigsInfo.Count > 1)
                {
                    config = patConfigsInfo[1];
                    if (!String.IsNullOrEmpty(config.crc))
                        model.configOvrID = config.crc;
                    if (!String.IsNullOrEmpty(config.date))
                        model.configOvrDate = config.date;
                }
                model.updaterHTTP = "";

                model.defaultPATRoot = Program.PAT_GetDefaultPATRoot();

                model.activePATConfig = Program.PAT_GetActiveConfig();
                model.activePATStatus = Program.PAT_Certification_Verify(ref PATLogs);
                model.activePATName = Program.PAT_GetActiveConfigName();

                model.message = "";
                model.success = true;
            }
            catch (Exception e)
            {
                model.message = e.Message;
                model.success = false;
            }
            finally
            {
                wrap = null;
                // Runs on success and failure alike, so the wrapper opened above is released even
                // when GetConfig threw.
                Program.ICQ_UninitWrapper();
            }

            return model;
        }
    }
}
