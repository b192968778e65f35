/*
 * Exposes a test API. GET returns two fixed strings, and POST runs a PAT check on a directory
 * through the ICQ wrapper. POST runs its steps in a fixed order: init the wrapper, set the root
 * directory, check the classes summary, run the test, read the status, then read the config. Any
 * wrapper call that returns nonzero stops the run with its own message. On success the report is
 * updated and the counts and message go back in a FakeResult.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net.Http;
using System.Web.Http;
using System.IO;

using BrideRo;
using BrideRo.Classes;


namespace ICQClient.Controllers
{
    public class FakeController : ApiController
    {
        public IEnumerable<string> Get()
        {
            return new string[] { "fake1", "fake2" };
        }

        public class SimpleModel
        {
            public string pat_path { get; set; }
        }

        public class FakeResult
        {
            public int number_of_files { get; set; }
            public int number_of_files_PAT { get; set; }
            public string message { get; set; }

            public bool success { get; set; }
        }

        /// <summary>
        /// No exception leaves this method. A null body, a null path or a missing directory ends up
        /// as success false, with the exception's message.
        /// </summary>
        public FakeResult Post([FromBody]SimpleModel value)
        {
            FakeResult res = new FakeResult();
            string path = value?.pat_path;
            int prevConfig;
            ICQWrapper wrapper = null;
            ICQResult result;
            ICQStatus status;
            string request="";

            try
            {
                DirectoryInfo di = new DirectoryInfo(path);

                if (!di.Exists)
                {
                    throw new Exception("Il percorso del PAT specificato non esistente o non è valido !");
                }

                wrapper = Program.ICQ_InitWrapper();
                prevConfig = Program.PAT_GetActiveConfig();

                // A nonzero active config is passed to PAT_EnableConfig with an empty second
                // argument before the root directory is set.
                if (prevConfig != 0)
                {
                    Program.PAT_EnableConfig(prevConfig, "");
                }

                request = path;
                if (wrapper.SetPATRootDirectory(request) != 0)
                {
                    throw new Exception("Impossibile impostare percorso base del PAT");
                }

                request = path;
                if (wrapper.CheckClassesSummary(request) != 0)
                {
                    throw new Exception("Impossibile leggere file sintesi classi PAT !<br><br>La directory radice specificata DEVE contenere il file di sintesi delle classi 'SintesiClassi_C.xls' compilato come da specifiche della Revione Selrivo.");
                }

                // result, status and report start as null and are filled by the wrapper through
                // ref; they are used only once every call has returned 0.
                result = null;
                if (wrapper.PerformTest(ref result) != 0)
                {
                    throw new Exception("Errore durante il test del PAT");
                }

                status = null;
                if (wrapper.GetMTStatus(ref status) != 0)
                {
                    throw new Exception("Errore durante analisi finale !");
                }

                ICQResult report = null;
                if (wrapper.GetConfig(ref report) != 0)
                {
                    throw new Exception("Impossibile ricavare configurazione del PAT - Report");
                }

                // The report is updated only after all five wrapper calls have succeeded, using
                // the config, the status and the test result together.
                Report.UpdateReport(report, status, result);

                // The file counts come from the status and the message comes from the test result.
                res.number_of_files = status.filestotal;
                res.number_of_files_PAT = status.filespat;
                res.message = result.message;
                res.success = true;
            }
            catch( Exception e )
            {
                res.message = e.Message;
                res.success = false;
            }
            finally
            {
                // This runs on both success and failure, even when the directory check throws
                // before ICQ_InitWrapper has been called.
                wrapper = null;
                Program.ICQ_UninitWrapper();
            }

            return res;
        }

    }

}
