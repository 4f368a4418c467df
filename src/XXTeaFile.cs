/*
 * Saves strings to disk encrypted with XXTEA and reads them back; on iOS both calls go to XcodeSDK
 * instead and the path is not used. Saving encodes the string as UTF-8, encrypts it with the
 * static key, prefixes a 16-byte header and writes the file, truncating any old one. Loading reads
 * the whole file, skips those 16 bytes, decrypts the rest and decodes it as UTF-8. A missing file
 * or any error returns an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class XXTeaFile
{
    /* 文件头长度 用于外部文件判断加密与否*/
    static int s_nFileHeadLen = 16;

    /* 加密使用KEY 为了防止出现非法文件 构造一个有意义的结合*/
    static string s_strKey = "YOUR_XXTEA_KEY";

    /* 文件头 用于外部文件判断加密与否*/
    static string s_strFileType = "EncryptXX";

    /// <summary>
    /// XXTEA文件读取
    /// </summary>
    /// <param name="strName">读取路径</param>
    /// <returns></returns>
    public static string LoadFileByXXTea(string strName)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return XcodeSDK.Instance.GetData();
        }

        // A missing file reads as an empty string, the same result as a failed read.
        if (!File.Exists(strName))
        {
            return string.Empty;
        }
        FileStream fs = new FileStream(strName, FileMode.OpenOrCreate);

        Debug.Log("fs.Length:" + fs.Length);
        /* 声明文件内容和大小 */
        byte[] data = new byte[fs.Length];
        // The header is skipped unread. A file shorter than 16 bytes gives a negative length here,
        // which the catch below reports.
        int dataLen = (int)fs.Length - s_nFileHeadLen;
        byte[] arrBody;
        try
        {
            arrBody = new byte[dataLen];
            /* 读取数据 */
            fs.Read(data, 0, data.Length);

            /* 设置指针到起始点 */
            fs.Seek(0, SeekOrigin.Begin);

            /* 获取文件正文 */
            MethodLibrary.ByteCopy(data, s_nFileHeadLen, ref arrBody, 0, dataLen);

            /* 声明文件所使用的Key */
            byte[] key = Encoding.UTF8.GetBytes(s_strKey);

            /* 获取解密后内容 */
            return Encoding.UTF8.GetString(XXTEA.Decrypt(arrBody, key));
        }
        catch (Exception ex)
        {
            Debug.LogError("read file error:" + strName);
            Debug.LogError(ex);
        }
        finally
        {
            if (fs != null)
            {
                fs.Close();
            }
        }

        // Reached only when the try block throws; a successful read returns from inside it.
        return string.Empty;
    }

    /// <summary>
    /// XXTEA文件保存
    /// </summary>
    /// <param name="strName">保存路径</param>
    /// <param name="pData">需要保存的内渌</param>
    public static void SaveFileByXXTea(string strName, string pData)
    {
        // On iOS the data is handed to XcodeSDK, where LoadFileByXXTea reads it, and no file is
        // written.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Debug.Log("XcodeSdk Save Datas");
            XcodeSDK.Instance.SaveData(pData);
            return;
        }
        // Missing directories are created first so the FileStream below can create the file.
        string sDirectory = Path.GetDirectoryName(strName);
        Debug.Log("sDirectory is " + sDirectory);
        if (Directory.Exists(sDirectory) == false)//如果不存在就创建file文件夹
        {
            Debug.Log(sDirectory + "Cach Directory is inexists,Create it~!");
            Directory.CreateDirectory(sDirectory);
        }

        FileStream fs = null;
        /* 如果文件不存在则创建文件 */
        if (!File.Exists(strName))
        {
            // Truncate empties an existing file, so a shorter save leaves no bytes of the previous
            // one behind.
            fs = new FileStream(strName, FileMode.OpenOrCreate);
        } else {
            fs = new FileStream(strName, FileMode.Truncate);
        }

        /* 声明文件所使用的Key */
        byte[] key = Encoding.UTF8.GetBytes(s_strKey);

        /* 声明加密前数据 */
        byte[] arrEncryptData = Encoding.UTF8.GetBytes(pData);

        /* 获取加密后内容 */
        byte[] encodeBody = XXTEA.Encrypt(arrEncryptData, key);

        /* 声明文件类型与加密类型 */
        byte[] typeHead = Encoding.UTF8.GetBytes(s_strFileType);
        // Header layout: 9 UTF-8 bytes of the type string, these 3 bytes, then the 4-byte body
        // length from BitConverter, 16 bytes in all to match s_nFileHeadLen. The loader never
        // reads the length field; it takes everything after the header as the body.
        byte[] confHead = new byte[3];
        confHead[0] = 0x00;
        confHead[1] = 0xCC;
        confHead[2] = 0xCC;

        Debug.Log("pData.Length：" + pData.Length);
        Debug.Log("s_nFileHeadLen：" + s_nFileHeadLen);
        Debug.Log("pData.Length + s_nFileHeadLen：" + (pData.Length + s_nFileHeadLen));
        Debug.Log("encodeBody Length：" + encodeBody.Length);

        /* 将文件正文非素长度转换为byte[] */
        byte[] sizeHead = BitConverter.GetBytes(encodeBody.Length);

        

        /* 获取整个文件头的内容 */
        byte[] arrHeadData = typeHead.Concat(confHead.Concat(sizeHead)).ToArray();
        Debug.Log("开始写文件，开始打印文件头内容："+ arrHeadData.Length);
        string strPrint = string.Empty;
        // Indexes up to s_nFileHeadLen, so the header must be at least that long; it is exactly
        // 16.
        for (var n = 0; n < s_nFileHeadLen;n++)
        {
            strPrint += arrHeadData[n];
            strPrint += " ";
        }
        Debug.Log(strPrint);

        /* 获取整个文件的内容 */
        byte[] fullData = arrHeadData.Concat(encodeBody).ToArray();

        Debug.Log("arrFullData.Length:" + fullData.Length);
        // Round-trips the encrypted body only to log the decoded length; the written data doesn't
        // depend on it.
        byte[] tes = XXTEA.Decrypt(encodeBody, key);
        string strd = Encoding.UTF8.GetString(tes);
        Debug.Log("decoded length:" + strd.Length);

        // XXTEA.Encrypt returns empty input unchanged, so an empty pData gives a header-only file
        // of 16 bytes.
        try
        {
            /* 写入文件 */
            fs.Write(fullData, 0, fullData.Length);
            fs.Flush();
            fs.Dispose();
            fs.Close();
        }
        catch (Exception ex)
        {
            Debug.LogError("write file error:" + strName);
            Debug.LogError(ex);
        }
        finally
        {
            if (fs != null)
            {
                fs.Close();
            }
        }
    }
}
