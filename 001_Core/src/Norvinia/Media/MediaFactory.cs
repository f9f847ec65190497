using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Norvinia.Configuration;
using Norvinia.Diagnostics;

namespace Norvinia.Media
{
    public static class MediaFactory
    {
        private static string mediaConnectionTypes = "serial|tcpc|loopb";
        private static Regex mediaName = new Regex(@"^(?<MediaType1>" + mediaConnectionTypes + @")(?=://)|^(?<MediaType2>" + mediaConnectionTypes + @")(:\d{1,})$");
        private static Regex parameterRegex = new Regex(@"(?<name>[^\?^\;\=]+)\=(?<value>[^\?^\;^\=]+)");
        private static string GetRxStringVariable(string connString, string resVarName, System.Text.RegularExpressions.Regex rx)
        {
            string resValue = string.Empty;
            System.Text.RegularExpressions.Match match = rx.Match(connString);
            if (match.Success)
            {
                resValue = match.Groups[resVarName].Value;
            }
            return resValue;
        }
        public static string getMediaType(string connString)
        {
            return GetRxStringVariable(connString, df.gs.Kv(), mediaName);
        }
        public static string getMediaParameterString(string connString)
        {
            return GetRxStringVariable(connString, df.gs.KW(), mediaName);
        }
        public static Dictionary<string, string> getParameters(string connString)
        {
            Dictionary<string, string> resDictionary = new Dictionary<string, string>();
            for (System.Text.RegularExpressions.Match m = parameterRegex.Match(connString); m.Success; m = m.NextMatch())
            {
                string name = m.Groups[df.gs.gL()].Value;
                if (resDictionary.ContainsKey(name))
                {
                    resDictionary[name] = m.Groups[df.gs.gl()].Value;
                }
                else
                {
                    resDictionary.Add(name, m.Groups[df.gs.gl()].Value);
                }
            }
            return resDictionary;
        }
        private static int getOccurrenceCount(string withinString, string occString)
        {
            return withinString.Length - withinString.Replace(occString, df.gs.B()).Length;
        }
        public static IMediaInterface GetMedia(string connString)
        {
            string healedConnString = connString;
            if (healedConnString == null) healedConnString = df.gs.B();
            if (healedConnString.ToLower().IndexOf(df.gs.Kw()) == 0)
            {
                healedConnString = healedConnString.Replace(healedConnString.Substring(0, 7), df.gs.KX());
            }
            int cfgPortPosition = -1;
            if (healedConnString.IndexOf(df.gs.Kx()) == 0)
            {
                string cfgTemp = healedConnString.Substring(6);
                int colonPos = cfgTemp.IndexOf(':');
                int parsedPort;
                if (colonPos >= 0 && int.TryParse(cfgTemp.AsSpan(colonPos + 1), out parsedPort))
                {
                    healedConnString = df.gs.KY() + cfgTemp.Substring(0, colonPos) + df.gs.Ky() + parsedPort.ToString();
                }
                else
                {
                    healedConnString = df.gs.KY() + (colonPos >= 0 ? cfgTemp.Substring(0, colonPos) + df.gs.KZ() : cfgTemp);
                }
                System.Console.WriteLine(df.gs.Kz() + healedConnString);
            }
            if (healedConnString.IndexOf(df.gs.Dn()) == 1 || healedConnString.IndexOf(df.gs.Dn()) == 2 || healedConnString.IndexOf(df.gs.Dn()) == 3)
            {
                if (getOccurrenceCount(healedConnString, df.gs.Dn()) == 3)
                {
                    cfgPortPosition = healedConnString.IndexOf(df.gs.aJ());
                    if (cfgPortPosition > 8)
                    {
                        healedConnString = healedConnString.Substring(0, cfgPortPosition) + df.gs.Ky() + healedConnString.Substring(cfgPortPosition + 1);
                    }
                    healedConnString = df.gs.KY() + healedConnString;
                }
            }
            if (healedConnString.IndexOf(df.gs.kA()) == 0)
            {
                healedConnString = df.gs.ka() + healedConnString;
            }
            else if (healedConnString.IndexOf(df.gs.kB()) == 0)
            {
                healedConnString = df.gs.kb() + healedConnString;
            }
            else if (healedConnString.IndexOf(df.gs.kC()) == 0 || healedConnString.IndexOf(df.gs.kD()) == 0)
            {
                healedConnString = df.gs.kc() + healedConnString;
            }
            if (healedConnString.IndexOf(df.gs.ka()) < 0 && healedConnString.IndexOf(df.gs.kb()) < 0)
            {
                string nameOnly = healedConnString;
                int portPos = healedConnString.IndexOf(df.gs.aJ());
                int port = 55555;
                if (portPos > 0)
                {
                    nameOnly = healedConnString.Substring(0, portPos);
                    int.TryParse(healedConnString.Substring(portPos + 1), out port);
                }
                if (getOccurrenceCount(nameOnly, df.gs.Dn()) < 3 &&
                    getOccurrenceCount(nameOnly, df.gs.E()) == 0 &&
                    getOccurrenceCount(nameOnly, df.gs.Cn()) == 0 &&
                    getOccurrenceCount(nameOnly, df.gs.ji()) == 0 &&
                    port > 0 && port <= 65535)
                {
                    healedConnString = df.gs.KY() + nameOnly;
                    if (portPos > 0)
                    {
                        healedConnString += df.gs.Ky() + port.ToString();
                    }
                }
            }
            Match m = mediaName.Match(healedConnString);
            if (m.Success)
            {
                Dictionary<string, string> mediaParamstDictionary = getParameters(m.Groups[df.gs.KW()].Value);
                IMediaInterface mediaInst = null;
                int connTimeout = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.kd(), 0);
                string rvcid = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.kE(), df.gs.B());
                string connPrefixType = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.ke(), df.gs.jk());
                if (connPrefixType.Length == 0)
                {
                    connPrefixType = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.ke().Replace(df.gs.CA(), df.gs.kF()), df.gs.jk());
                }
                string connPrefix = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.CA(), df.gs.B());
                if (connPrefix.Length == 0)
                {
                    connPrefix = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.CA().Replace(df.gs.CA(), df.gs.kF()), df.gs.B());
                }
                string connPrefixRes = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.CB(), df.gs.B());
                if (connPrefixRes.Length == 0)
                {
                    connPrefixRes = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.CB().Replace(df.gs.CA(), df.gs.kF()), df.gs.B());
                }
                // postfixes:
                string connSuffixType = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.kf(), df.gs.jk());
                if (connSuffixType.Length == 0)
                {
                    connSuffixType = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.kf().Replace(df.gs.Cb(), df.gs.kG()), df.gs.jk());
                }
                string connSuffix = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.Cb(), df.gs.B());
                if (connSuffix.Length == 0)
                {
                    connSuffix = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.Cb().Replace(df.gs.Cb(), df.gs.kG()), df.gs.B());
                }
                string connSuffixRes = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.CC(), df.gs.B());
                if (connSuffixRes.Length == 0)
                {
                    connSuffixRes = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.CC().Replace(df.gs.Cb(), df.gs.kG()), df.gs.B());
                }
                string cfgExceptMode = FlexSettings.GetWithDefaultValue(mediaParamstDictionary, df.gs.kg(), df.gs.B());
                int cfgExceptRdCallCnt = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.kH(), 0);
                int cfgExceptWrCallCnt = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.kh(), 0);
                int cfgExceptIdlePer = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.kI(), 0);
                int cfgRxerInvPer = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.ki(), 15);
                bool cfgRxerInvEna = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.kJ(), 0) != 0;
                int cfgRxProb = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.kj(), 0);
                int cfgRxFluff = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.kK(), 0);
                int cfgRxPurge = FlexSettings.GetIntWithDefaultValue(mediaParamstDictionary, df.gs.kk(), 0);

                // select type of media
                string mediaType = m.Groups[df.gs.Kv()].Value;
                if (mediaType == df.gs.bE())
                {
#if WITH_SERIAL_MEDIA_INTERFACE && (WINDOWS || LINUX)
                    mediaInst = new MediaSerial(mediaParamstDictionary);
#else
                    throw new Exception(df.gs.kM() + mediaType);
#endif
                }
                else if (mediaType == df.gs.kL())
                {
                    mediaInst = new MediaSocketTcpClient(mediaParamstDictionary);
                }
                else if (mediaType == df.gs.kl())
                {
                    mediaInst = new MediaLoopBack(mediaParamstDictionary);
                }
                else
                {
                    throw new Exception(df.gs.kM() + m.Groups[df.gs.Kv()].Value);
                }
                // set connString
                mediaInst.SetConnectionString(healedConnString);
                mediaInst.RVCID = rvcid;
                // prefx:
                mediaInst.CONNPREFIX_TYPE = connPrefixType;
                mediaInst.CONNPREFIX = connPrefix;
                mediaInst.CONNPREFIX_RES = connPrefixRes;
                // sufx:
                mediaInst.CONNSUFFIX_TYPE = connSuffixType;
                mediaInst.CONNSUFFIX = connSuffix;
                mediaInst.CONNSUFFIX_RES = connSuffixRes;
                // cfgSim:
                mediaInst.cfgSimExceptionMode = cfgExceptMode;
                mediaInst.cfgSimReadExceptionCallCount = cfgExceptRdCallCnt;
                mediaInst.cfgSimWriteExceptionCallCount = cfgExceptWrCallCnt;
                mediaInst.cfgSimIdleExceptionInactMs = cfgExceptIdlePer;
                mediaInst.cfgSimIdleExceptionFreqS = cfgRxerInvPer;
                mediaInst.cfgSimRxByteErrorsEnabled = cfgRxerInvEna;
                mediaInst.cfgSimRxByteErrorModifiedMsgCount = cfgRxProb;
                mediaInst.cfgSimRxByteRandomByteAddedMsgCount = cfgRxFluff;
                mediaInst.cfgSimRxByteRemovedMsgCount = cfgRxPurge;
                // end cfgSim
                // set used params
                mediaInst.SetUsedMediaConnectionString(healedConnString);
                mediaInst.SetConnTimeout(connTimeout);
                return mediaInst;
            }
            Trace.Error(df.gs.km() + connString + df.gs.kN() + mediaConnectionTypes.Replace(df.gs.kn(), df.gs.B()));
            throw new Exception(df.gs.km() + connString + df.gs.kO() + mediaConnectionTypes.Replace(df.gs.kn(), df.gs.B()));
        }
    }
}
