using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Godot;
using HttpClient = System.Net.Http.HttpClient;

namespace play_car.util;

public abstract class FileUtil
{
    /// <summary>
    /// Read on every access, so a changed project setting applies to the next request; the second
    /// argument is returned when the setting is absent.
    /// </summary>
    private static string _host => (string)ProjectSettings.GetSetting("play_car/ghost_server/host", "https://www.ghost-server.example");
    private static readonly string _gamePlatform = "TapTap";

    public static void UploadFile(string filePath, string rankId, string kid, string macKey)
    {
        var client = new HttpClient();
        Task.Run(async () =>
        {
            try
            {
                client.DefaultRequestHeaders.Add("Game-Platform", _gamePlatform);
                client.DefaultRequestHeaders.Add("RankId", rankId);
                client.DefaultRequestHeaders.Add("Kid", kid);
                client.DefaultRequestHeaders.Add("MacKey", macKey);

                using var form = new MultipartFormDataContent();
                var fileContent = new ByteArrayContent(
                    await File.ReadAllBytesAsync(ProjectSettings.GlobalizePath(filePath)));
                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                // The file bytes are sent as generic binary under the form field "file", named
                // after the last segment of the path.
                form.Add(fileContent, "file", Path.GetFileName(filePath));
                var response = await client.PostAsync($"{_host}/ghost/upload", form);
                var result = await response.Content.ReadAsStringAsync();
                GD.Print("数据上传完成!", result);
            }
            catch (Exception e)
            {
                GD.Print("上传错误", e.Message);
            }
        });
    }

    public static void DownloadFile(string rankId, string openId)
    {
        var client = new HttpClient();
        Task.Run(async () =>
        {
            try
            {
                client.DefaultRequestHeaders.Add("Game-Platform", _gamePlatform);
                client.DefaultRequestHeaders.Add("RankId", rankId);
                client.DefaultRequestHeaders.Add("OpenId", openId);
                // The player ID is Base64Url encoded so it becomes a single file name with no '/'
                // or '+'. Each player keeps one file per rank, and a later download for the same
                // pair overwrites it.
                var path = $"user://ghost/{rankId}/{Base64UrlEncode(openId)}.json";
                var realPath = ProjectSettings.GlobalizePath(path);
                var dir = Path.GetDirectoryName(realPath);
                // The folder has to exist before WriteAllBytesAsync, which does not create
                // directories.
                if (!Directory.Exists(dir) && dir != null)
                {
                    Directory.CreateDirectory(dir);
                }

                var data = await client.GetByteArrayAsync($"{_host}/ghost/download");
                await File.WriteAllBytesAsync(realPath, data);
            }
            catch (Exception e)
            {
                GD.Print("下载错误" + e.Message);
            }
        });
    }

    /// <summary>
    /// Standard Base64 of the UTF-8 bytes, then the padding is stripped and '+' and '/' are swapped
    /// for '-' and '_'. For example, "ab" gives "YWI=" and then "YWI".
    /// </summary>
    public static string Base64UrlEncode(string data)
    {
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(data))
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }
}
