/*
 * Integer codes for result file types and error types. Each code packs a category into the bits
 * from 4 up and a subtype into the low four bits. Both classes only hold constants.
 */
using BrideRo;
using BrideRo.Classes;


namespace BrideRo
{
    public class ICQResultFileTypes
    {
        /// <summary>
        /// The code is subtype + (category &lt;&lt; 4). For example PEFT_SPATIAL_SHP = 2 + 16 = 34;
        /// code &gt;&gt; 4 gives category 1 and code &amp; 15 gives subtype 2. Subtype 0 is the
        /// bare category.
        /// </summary>
        public const int PEFT_NOFILE = 0 + (0 << 4);

        public const int PEFT_SPATIAL = 0 + (1 << 4);
        public const int PEFT_SPATIAL_MDB = 1 + (1 << 4);
        public const int PEFT_SPATIAL_SHP = 2 + (1 << 4);

        public const int PEFT_DATA = 0 + (2 << 4);
        public const int PEFT_DATA_MDB = 1 + (2 << 4);
        public const int PEFT_DATA_DBF = 2 + (2 << 4);

        public const int PEFT_XML = 0 + (3 << 4);
        public const int PEFT_XML_METADATA = 1 + (3 << 4);

        /// <summary>
        /// PDF is category 5 with no subtypes, value 80.
        /// </summary>
        public const int PEFT_PDF = 0 + (5 << 4);

        public const int PEFT_SPREADSHEET = 0 + (6 << 4);
        public const int PEFT_SPREADSHEET_XLS = 1 + (6 << 4);
        public const int PEFT_SPREADSHEET_CSV = 2 + (6 << 4);

        public const int PEFT_RASTER = 0 + (7 << 4);
        public const int PEFT_RASTER_TIFF = 1 + (7 << 4);
        public const int PEFT_RASTER_ECW = 2 + (7 << 4);

        /// <summary>
        /// 9 + 144 = 153, the same number as PEET_CONFIGURATION, so a raw value does not show which
        /// table it belongs to.
        /// </summary>
        public const int PEFT_CONFIG = 9 + (9 << 4);
 
        public ICQResultFileTypes() { }        
    }

    public class ICQResultErrorTypes
    {
        /// <summary>
        /// Uses the same packing as the file types; category 0 holds the generic error (0) and the
        /// plain message (1).
        /// </summary>
        public const int PEET_GENERIC	                    = 0 + (0 << 4);  
        public const int PEET_MESSAGE	                    = 1 + (0 << 4);

        public const int PEET_INGR_SHP_CTRL_NOME            = 0 + (2 << 4);
        public const int PEET_INGR_SHP_CTRL_PATH            = 1 + (2 << 4);
        public const int PEET_INGR_SHP_ERR_COD_GRP          = 2 + (2 << 4);
        public const int PEET_INGR_SHP_ERR_COD_MAT          = 3 + (2 << 4);
        public const int PEET_INGR_SHP_ERR_COD_TEMA         = 4 + (2 << 4);
        public const int PEET_INGR_SHP_ERR_COD_CLASSE       = 5 + (2 << 4);
        public const int PEET_INGR_SHP_ERR_COD_PRIMIT       = 6 + (2 << 4);
        public const int PEET_INGR_SHP_ERR_TIPOLOGIA        = 7 + (2 << 4);
        public const int PEET_INGR_SHP_NO_COOR              = 8 + (2 << 4);
        public const int PEET_INGR_SHP_NO_DATO              = 9 + (2 << 4);
        public const int PEET_INGR_SHP_NO_METADATO          = 10 + (2 << 4);
        /// <summary>
        /// Subtype 15, the largest that fits in four bits, is the generic code of each ingestion
        /// category: 15 + 32 = 47 here.
        /// </summary>
        public const int PEET_INGR_SHP_GENERIC              = 15 + (2 << 4);

        /// <summary>
        /// The DBF category (3) starts at subtype 1, so 48 is not an error code.
        /// </summary>
        public const int PEET_INGR_DBF_ERR_VALPRED          = 1 + (3 << 4);
        public const int PEET_INGR_DBF_ERR_DOM              = 2 + (3 << 4);
        public const int PEET_INGR_DBF_NO_FIELD             = 3 + (3 << 4);
        public const int PEET_INGR_DBF_RR_POSIZIONE         = 4 + (3 << 4);
        public const int PEET_INGR_DBF_NULL_VALDOM          = 5 + (3 << 4);
        public const int PEET_INGR_DBF_GENERIC              = 15 + (3 << 4);

        /// <summary>
        /// The XML errors 00 to 09 take the values 64 to 73, and their generic code is 79.
        /// </summary>
        public const int PEET_INGR_XML_ERR_00	            = 0 + (4 << 4);  
        public const int PEET_INGR_XML_ERR_01	            = 1 + (4 << 4);
        public const int PEET_INGR_XML_ERR_02	            = 2 + (4 << 4);
        public const int PEET_INGR_XML_ERR_03	            = 3 + (4 << 4);
        public const int PEET_INGR_XML_ERR_04	            = 4 + (4 << 4);
        public const int PEET_INGR_XML_ERR_05	            = 5 + (4 << 4);
        public const int PEET_INGR_XML_ERR_06	            = 6 + (4 << 4);
        public const int PEET_INGR_XML_ERR_07	            = 7 + (4 << 4);
        public const int PEET_INGR_XML_ERR_08	            = 8 + (4 << 4);
        public const int PEET_INGR_XML_ERR_09	            = 9 + (4 << 4);
        public const int PEET_INGR_XML_GENERIC              = 15 + (4 << 4);

        /// <summary>
        /// 9 + (9 &lt;&lt; 4) = 153.
        /// </summary>
        public const int PEET_CONFIGURATION                 = 9 + (9 << 4);
        
        public ICQResultErrorTypes() { }
    
    }

}
