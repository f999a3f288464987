/*
 * Turns an integer return code into a message and a success flag. GetCodeInfo first folds several
 * raw codes onto OR_Codes values. It then picks a text for each case: when an Installation is
 * given it asks for a resource keyed by the enum member's name, and otherwise it uses the built-in
 * strings below. IsCodeNdr separately tells whether a code belongs to the no-data group; this
 * matters because GetCodeInfo reports all of those codes with the single or_ntr text and does not
 * keep the original value.
 */
using System;

namespace belrara
{
    class ORRetCodeAnalyzer
    {
        /// <summary>
        /// Passes no Installation, so every text comes from the built-in strings and the
        /// product-specific branches are skipped.
        /// </summary>
        static public bool GetCodeInfo(int Code, ref string Description, ref bool IsSuccess)
        {
            return GetCodeInfo(Code, null, ref Description, ref IsSuccess);
        }

        /// <summary>
        /// Raw codes that are not OR_Codes members and are handled by value in GetCodeInfo and
        /// IsCodeNdr.
        /// </summary>
        const int CantReadCode = -4;
        /// <summary>
        /// Both of these codes are rewritten to or_ok before the switch, so they report the success
        /// text with IsSuccess true.
        /// </summary>
        const int FakedOkMhxCode = -17;
        const int FakedOkOeCode = -27;
        /// <summary>
        /// These three codes are rewritten to or_ntr before the switch; IsCodeNdr also treats them
        /// as no-data codes.
        /// </summary>
        const int NdrCodeA = -23;
        const int NdrCodeB = -777;
        const int NdrCodeC = -2000;
        const int AccessDamagedCode = -24;
        const int AccessRecoveredCode = -25;

        /// <summary>
        /// Built-in texts, used as they stand when no Installation is passed and handed to
        /// Installation.Resource along with the key when one is.
        /// </summary>
        static string IDS_CANT_READ = "Could not read damaged file.";
        static string IDS_CANT_READ_RR = "Could not read damaged disk.";
        static string or_ok = "Recovery successfully completed.";
        static string or_orcmn = "Could not load ORCMN.DLL or incorrect DLL version.";
        static string or_internal = "Internal product error.\n Warning: The recovery process has ended abnormally. Please review recovery results carefully. If necessary, contact our technical support team and send us log files for analysis.";
        static string or_ntr = "No data to recover detected.";
        static string or_accessdmg = "Access denied.";
        static string or_cwf = "Could not write recovered file.";
        static string or_accessrec = "Access denied.";
        static string or_enomem = "Not enough memory.";
        static string or_ispstfile = "PST file has been detected and could not be recovered with ExchangeRecovery. PST files can be recovered using Recovery for Outlook";
        static string or_otlopen = "Microsoft Outlook or Outlook Express is open now, please close it and try again.";
        static string or_cnmsisam = "No MS ISAM present";
        static string or_cnmsofd = "No MS Money installed or incorrect MS Money version";
        static string or_ok_inp = "The recovered folder has been added to the Outlook Express message store";
        static string or_sqlopen = "Microsoft SQL Server is active now, please stop it and try again";
        static string or_bad_password = "Wrong password";
        static string or_enodisk = "The recovered files could not be written. Please make sure that there's enough free space on the target directory disk available or check the access permissions.";
        static string or_cnppt = "General PowerPoint error";
        static string or_cnmapi = "General MAPI error";
        static string or_cndao = "DAO not present or incompatible DAO version.";
        static string or_ok_comp_fonts = "The damaged file employs features that may \nrequire manual recovery (composite fonts).\nIf not satisfied with Recovery for PDF results,\nplease send the damaged file for review \nby TorviBex Technical Support team at support@torlevio.example";
        static string or_notemp = "Could not operate with Money template directory.";
        static string or_cnaccess = "General Access error";
        static string or_cnoutlook = "General Outlook error";
        static string or_cnwapi = "General Word API error";
        static string or_cnusrcnc = "Recovery canceled by user";
        static string or_invover = "Incompatible MS Outlook version. Outlook 2000 or later required.";
        static string or_cnmny = "Common MS Money error";
        static string or_mny_tpl_err = "Error: MS Money template file.";
        static string or_nojetdll = "Error: Can't load MS Access Jet DLL.";
        static string or_ok_need_wpr = "No graphics (bmp, jpeg, tiff, gif, wpg) and OLE-objects are recovered. To restore file in full please install WordPerfect Office.";
        static string or_ok_ad_notfound = "The program could not find Active Directory to import recovery results. The recovery process must be run under Windows Server with Active Directory installed.";
        static string or_ad_domain_ctr_notfound = "The program could not find Domain Controller";
        static string or_ad_notcreate = "Your account has limited access rights. The recovery process requires full access rights. Please log in as administrator to proceed.";
        static string or_outlnotdetected = "Microsoft Office Outlook is not installed on current system. \r\nPlease install it and repeat undelete process again.";
        static string or_toolongresultpath = "Length of the output path for file is more than 260 symbols total. Recovery is impossible until the file is renamed/moved so that the output path length is less than 260 symbols.";
        static string or_extensionnotsupported = "Files of this type cannot be recovered under Standard License. Upgrade to enable recovery.";
        static string or_time_is_up = "Recovery process has been terminated. Timeout exceeded {0} second(s).";
        /// <summary>
        /// The {0} placeholder receives the product name, or an empty string, in the TamperedDll
        /// case.
        /// </summary>
        static string TamperedDll = "{0} was unable to locate dll files required for recovery. Please try reinstalling the product. If the problem remains please contact our support team.";
        /// <summary>
        /// Formatted with the raw code in the default case.
        /// </summary>
        static string UnknownError = "Unknown error {0}. Please contact software developers";

        /// <summary>
        /// Matches the three raw no-data codes plus the or_ntr and or_internal enum values; for
        /// example, -777 gives true, and so does a code that is already or_ntr.
        /// </summary>
        public static bool IsCodeNdr(int Code)
        {
            if (Code == NdrCodeA ||
                Code == NdrCodeB ||
                Code == NdrCodeC ||
                Code == (int)OR_Codes.or_ntr ||
                Code == (int)OR_Codes.or_internal)
                return true;
            return false;
        }

        /// <summary>
        /// Builds the resource key from the enum member's name; for example, OR_Codes.or_cwf gives
        /// "App/Resources/ORRetCodes/or_cwf". With no Installation the built-in text is returned
        /// unchanged.
        /// </summary>
        static string GetDescription(OR_Codes orCode, Installation inst, string strDefVal)
        {
            string strText = strDefVal;
            if (inst != null)
            {
                string name = System.Enum.GetName(typeof(OR_Codes), orCode);
                strText = inst.Resource("App/Resources/ORRetCodes/" + name, strText);
            }
            return strText;
        }

        /// <summary>
        /// Description is written on every path, including the default case. The return value is
        /// true on every path, so callers must read IsSuccess for the outcome.
        /// </summary>
        static public bool GetCodeInfo(int Code, Installation inst, ref string Description, ref bool IsSuccess)
        {
            //this part of code changes real error codes to faked success codes      
            if (Code == FakedOkMhxCode || Code == FakedOkOeCode)
                Code = (int)OR_Codes.or_ok;
            // For example, -2000 becomes or_ntr and yields the no-data text with IsSuccess false;
            // a caller that needs the raw value must call IsCodeNdr before this point.
            if (Code == NdrCodeA || Code == NdrCodeB || Code == NdrCodeC)
                Code = (int)OR_Codes.or_ntr;
            
            //Set Ups the Default Values.
            IsSuccess = false;            
            // Holds the second text in the two cases that join two messages together.
            string s = null;
            switch (Code)
            {
                // One of five success cases, along with or_ok_inp, or_ok_comp_fonts,
                // or_ok_need_wpr and or_ok_ad_notfound.
                case (int)OR_Codes.or_ok:
                    Description = GetDescription(OR_Codes.or_ok, inst, or_ok);
                    IsSuccess = true;
                    break;
                case (int)OR_Codes.or_orcmn:
                    Description = GetDescription(OR_Codes.or_orcmn, inst, or_orcmn);
                    break;
                case (int)OR_Codes.or_internal:
                    Description = GetDescription(OR_Codes.or_internal, inst, or_internal);
                    break;
                case (int)OR_Codes.or_ntr:
                    Description = GetDescription(OR_Codes.or_ntr, inst, or_ntr);
                    break;
                case (int)OR_Codes.or_cnppt:
                    Description = GetDescription(OR_Codes.or_cnppt, inst, or_cnppt);
                    break;
                case (int)OR_Codes.or_cnmapi:
                    Description = GetDescription(OR_Codes.or_cnmapi, inst, or_cnmapi);
                    break;
                case (int)OR_Codes.or_cndao:
                    Description = GetDescription(OR_Codes.or_cndao, inst, or_cndao);
                    break;
                case (int)OR_Codes.or_cnaccess:
                    Description = GetDescription(OR_Codes.or_cnaccess, inst, or_cnaccess);
                    break;
                case (int)OR_Codes.or_cnoutlook:
                    Description = GetDescription(OR_Codes.or_cnoutlook, inst, or_cnoutlook);
                    break;
                case (int)OR_Codes.or_cnwapi:
                    Description = GetDescription(OR_Codes.or_cnwapi, inst, or_cnwapi);
                    break;
                case (int)OR_Codes.or_cnmny:
                    Description = GetDescription(OR_Codes.or_cnmny, inst, or_cnmny);
                    break;
                case (int)OR_Codes.or_mny_tpl_err:
                    Description = GetDescription(OR_Codes.or_mny_tpl_err, inst, or_mny_tpl_err);
                    break;
                case (int)OR_Codes.or_ad_domain_ctr_notfound:
                    Description = GetDescription(OR_Codes.or_ad_domain_ctr_notfound, inst, or_ad_domain_ctr_notfound);
                    break;

                    #region cncnmsx
                case (int)OR_Codes.or_cnmsisam:
                    Description = GetDescription(OR_Codes.or_cnmsisam, inst, or_cnmsisam);
                    break;
                case (int)OR_Codes.or_cnmsofd:
                    Description = GetDescription(OR_Codes.or_cnmsofd, inst, or_cnmsofd);
                    break;

                    #endregion cn
                case (int)OR_Codes.or_cnusrcnc:
                    Description = GetDescription(OR_Codes.or_cnusrcnc, inst, or_cnusrcnc);
                    break;

                case (int)OR_Codes.or_outlnotdetected:
                    Description = GetDescription(OR_Codes.or_outlnotdetected, inst, or_outlnotdetected);
                    break;
                case (int)OR_Codes.or_ad_notcreate:
                    Description = GetDescription(OR_Codes.or_ad_notcreate, inst, or_ad_notcreate);
                    break;

                case (int)OR_Codes.or_extensionnotsupported:
                    Description = GetDescription(OR_Codes.or_extensionnotsupported, inst, or_extensionnotsupported);
                    break;

                    #region or's
                case (int)OR_Codes.or_invover:
                    Description = GetDescription(OR_Codes.or_invover, inst, or_invover);
                    break;
                case (int)OR_Codes.or_cwf:
                    Description = GetDescription(OR_Codes.or_cwf, inst, or_cwf);
                    break;
                // The text is stored with its {0} placeholder still in place, since this case does
                // not format it.
                case (int)OR_Codes.or_time_is_up:
                    Description = GetDescription(OR_Codes.or_time_is_up, inst, or_time_is_up);
                    break;
                case (int)OR_Codes.or_enomem:
                    Description = GetDescription(OR_Codes.or_enomem, inst, or_enomem);
                    break;
                case (int)OR_Codes.or_ispstfile:
                    Description = GetDescription(OR_Codes.or_ispstfile, inst, or_ispstfile);
                    break;
                case (int)OR_Codes.or_otlopen:
                    Description = GetDescription(OR_Codes.or_otlopen, inst, or_otlopen);
                    break;
                // Counted as success even though it is not or_ok.
                case (int)OR_Codes.or_ok_inp:
                    Description = GetDescription(OR_Codes.or_ok_inp, inst, or_ok_inp);
                    IsSuccess = true;
                    break;
                case (int)OR_Codes.or_sqlopen:
                    Description = GetDescription( OR_Codes.or_sqlopen, inst, or_sqlopen);
                    break;
                case (int)OR_Codes.or_bad_password:
                    Description = GetDescription( OR_Codes.or_bad_password, inst, or_bad_password);
                    break;
                case (int)OR_Codes.or_enodisk:
                    Description = GetDescription(OR_Codes.or_enodisk, inst, or_enodisk);
                    break;
                // The order matters here. The general resource is read first, and when
                // CurrentProduct is "mhx" it is replaced by the _RR text and resource, so the
                // first lookup is discarded for that product.
                case CantReadCode:
                    Description = IDS_CANT_READ;
                    if (inst != null)
                        Description = inst.Resource("App/Resources/ui/CodeAnalyze/IDS_CANT_READ", Description);
                    if (inst != null && inst.CurrentProduct == "mhx")
                    {
                        Description = IDS_CANT_READ_RR;
                        Description = inst.Resource("App/Resources/ui/CodeAnalyze/IDS_CANT_READ_RR", Description);
                    }
                    break;
                // Chooses the unreadable-file text the same way as the case above, then appends
                // the access text with no separator; with no Installation the result is "Could not
                // read damaged file.Access denied."
                case AccessDamagedCode:
                    Description = IDS_CANT_READ;
                    if (inst != null)
                        Description = inst.Resource("App/Resources/ui/CodeAnalyze/IDS_CANT_READ", Description);
                    if (inst != null && inst.CurrentProduct == "mhx")
                    {
                        Description = IDS_CANT_READ_RR;
                        Description = inst.Resource("App/Resources/ui/CodeAnalyze/IDS_CANT_READ_RR", Description);
                    }
                    s = GetDescription(OR_Codes.or_accessdmg, inst, or_accessdmg);
                    Description += s;
                    break;
                // Joins the write-failure text and the or_accessrec text; with no Installation the
                // result is "Could not write recovered file.Access denied."
                case AccessRecoveredCode:
                    Description = GetDescription(OR_Codes.or_cwf, inst, or_cwf);
                    s = GetDescription(OR_Codes.or_accessrec, inst, or_accessrec);
                    Description += s;
                    break;
                // Reported as success even though the text warns that manual recovery may be
                // needed.
                case (int)OR_Codes.or_ok_comp_fonts:
                    Description = GetDescription(OR_Codes.or_ok_comp_fonts, inst, or_ok_comp_fonts);
                    IsSuccess = true;
                    break;
                case (int)OR_Codes.or_notemp:
                    Description = GetDescription(OR_Codes.or_notemp, inst, or_notemp);
                    break;
                    #endregion cncnmsx
                // This case and the next both end as success despite their cautionary texts.
                case (int)OR_Codes.or_ok_need_wpr:
                    Description = GetDescription(OR_Codes.or_ok_need_wpr, inst, or_ok_need_wpr);
                    IsSuccess = true;
                    break;
                case (int)OR_Codes.or_ok_ad_notfound:
                    Description = GetDescription(OR_Codes.or_ok_ad_notfound, inst, or_ok_ad_notfound);
                    IsSuccess = true;
                    break;
                case (int)OR_Codes.or_toolongresultpath:
                    Description = GetDescription(OR_Codes.or_toolongresultpath, inst, or_toolongresultpath);
                    break;
                case (int)OR_Codes.or_nojetdll:
                    Description = GetDescription(OR_Codes.or_nojetdll, inst, or_nojetdll);
                    break;
                // The text is looked up first and then formatted. With no Installation, {0}
                // becomes an empty string, so the message starts with a space.
                case (int)OR_Codes.TamperedDll:
                    Description = GetDescription(OR_Codes.TamperedDll, inst, TamperedDll);
                    Description = String.Format(Description, inst != null ? inst.CurrentORProduct.Name : String.Empty);
                    break;
                // For example, code 12345 yields "Unknown error 12345. Please contact software
                // developers" with IsSuccess false.
                default:
                    Description = String.Format(UnknownError, Code);
                    break;
            }

            return true;
        }
    }
}
