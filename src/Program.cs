/*
 * Asks the user for a resolution choice and a page count, then fetches that many listing pages for
 * that resolution. It pulls image paths out of each page's HTML and writes them all to a
 * download-list file, which it then opens through the shell. Main drives the prompts and the page
 * loop. GetPicUrls does one HTTP GET per page and returns the absolute image URLs it found, in
 * page order. Network and file errors are not caught, so they end the program.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;

namespace ConsoleApplication1
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Title = "interfacelift图片解析工具 V2.0";
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("本程序用于解析interfacelift.com网站图片");
            Console.WriteLine("图片有以下分辨率:");
            Console.WriteLine("1 : 2880x1800");
            Console.WriteLine("2 : 2560x1600");
            Console.WriteLine("3 : 2560x1440");
            Console.WriteLine("4 : 1920x1200");
            Console.WriteLine("5 : 2880x1800");
            Console.WriteLine("6 : 1680x1050");
            Console.WriteLine("7 : 1440x900");
            Console.WriteLine("8 : 1280x800");
            Console.WriteLine("请输入要下载的图片分辨率序号:");
            string pixel = "";
            bool condition = true;
            // The flag is cleared at the start of each pass and set again only by the default
            // branch, so any text other than 1 to 8 repeats the prompt, and pixel keeps the first
            // valid choice.
            while (condition)
            {
                condition = false;
                switch (Console.ReadLine())
                {
                    case "1":
                        pixel = "2880x1800";
                        break;
                    case "2":
                        pixel = "2560x1600";
                        break;
                    case "3":
                        pixel = "2560x1440";
                        break;
                    case "4":
                        pixel = "1920x1200";
                        break;
                    case "5":
                        pixel = "2880x1800";
                        break;
                    case "6":
                        pixel = "1680x1050";
                        break;
                    case "7":
                        pixel = "1440x900";
                        break;
                    case "8":
                        pixel = "1280x800";
                        break;


                    default:
                        Console.WriteLine("输入无效!请重新输入分辨率序号:");
                        condition = true;
                        break;
                }
            }
            Console.WriteLine("请输入从第1页开始要解析的页数(例如,输入3代表从第1页解析到第3页):");
            int count;
            // A failed parse or a value below 1 repeats the prompt; for example "0" or "abc" ask
            // again, while "3" gives count 3.
            while (!int.TryParse(Console.ReadLine(), out count) || count < 1)
            {
                Console.WriteLine("输入无效!请重新输入页数:");
            }
            StringBuilder stb = new StringBuilder();
            // Pages are numbered from 1, so count 3 requests index1.html, index2.html and
            // index3.html in that order.
            for (int i = 1; i <= count; i++)
            {
                ArrayList strList = GetPicUrls(pixel, "index" + i + ".html");

                foreach (var item in strList)
                {
                    // AppendLine adds its own line break after the appended "\r\n", so each URL
                    // line ending in '|' is followed by a blank line.
                    stb.AppendLine(item + "|" + "\r\n");
                }
            }
            Console.WriteLine("解析完成!");
            // The file goes to the current working directory and replaces any earlier file of the
            // same name.
            File.WriteAllText("interfacelift图片批量下载任务.downlist", stb.ToString());
            Console.WriteLine("迅雷下载任务文件已经保存在程序目录下,请启动迅雷进行下载!");
            // UseShellExecute makes the OS open the list with whatever program is registered for
            // its extension.
            Process.Start(new ProcessStartInfo("interfacelift图片批量下载任务.downlist") { UseShellExecute = true });
            Console.ReadKey();
        }

        private static ArrayList GetPicUrls(string pixel, string fileName)
        {
            Console.WriteLine(fileName + " 开始加载...");
            // For pixel 1920x1200 and page index2.html, the URL ends in
            // /widescreen/1920x1200/index2.html.
            string URL = "http://interfacelift.com/wallpaper/downloads/date/widescreen/" + pixel + "/" + fileName;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            request.Accept = "text/html, application/xhtml+xml, */*";
            request.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)";
            request.KeepAlive = true;
            request.Timeout = 60000;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Method = "GET";
            request.ContentType = "application/x-www-form-urlencoded";
            request.AutomaticDecompression = DecompressionMethods.GZip;
            using HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse();
            using StreamReader sr = new StreamReader(webResponse.GetResponseStream());
            string html = sr.ReadToEnd();
            Console.WriteLine(fileName + " 开始解析,共有 " + html.Length + "B");
            // Dropping carriage returns before splitting on line feeds gives one entry per line,
            // whether the page uses CRLF or LF endings.
            html = html.Replace("\r", "");
            string[] strArray = html.Split('\n');
            ArrayList picList = new ArrayList();
            foreach (string item in strArray)
            {
                // Only trimmed lines ending in this exact tag tail are taken. The text between the
                // first two double quotes on such a line is used as the path, so changed page
                // markup gives zero matches rather than an error.
                if (item.Trim().EndsWith("align=\"center\" width=\"77\" height=\"27\" /></a>"))
                {
                    string strPicPath = item.Trim().Split('"')[1];
                    picList.Add("http://interfacelift.com/" + strPicPath);
                }
            }
            Console.WriteLine(fileName + " 解析完成.发现 " + picList.Count + " 张图片");
            return picList;
        }

    }
}
