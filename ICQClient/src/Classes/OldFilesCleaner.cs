/*
 * Deletes the subdirectories (with all their contents) and the files directly inside one folder
 * when their creation time is at or before midnight today minus maxAge days. With maxAge 2,
 * anything created up to the start of the day before yesterday is removed. A failed deletion is
 * swallowed and the next item tried, and a missing or unreadable folder makes the call do nothing.
 * Synchronized on this static method lets only one thread run a cleanup at a time.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ICQClient.Classes
{
    public class OldFilesCleaner
    {
        public OldFilesCleaner()
        {
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void CleanOutPutData(string path, int maxAge)
        {
            try 
	        {	        
                var directory = new DirectoryInfo(path);

                var dircollection = directory.GetDirectories();
                foreach (var dir in dircollection)
                {
                    if (dir.CreationTime <= DateTime.Today.AddDays(-maxAge))
                    {
                        try 
                        {	        
		                    dir.Delete(true);
	                    }
	                    catch (Exception)
	                    {
	                    }
                    }
                }

                var filecollection = directory.GetFiles("*.*");
                foreach (var file in filecollection)
                {
                    if (file.CreationTime <= DateTime.Today.AddDays(-maxAge))
                    {
                        try 
                        {	        
		                    file.Delete();
	                    }
	                    catch (Exception)
	                    {
	                    }
                    }
                }
	        }
	        catch (Exception)
	        {
	        }
        }
    }
}
