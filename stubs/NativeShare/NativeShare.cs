// Stand-in for the NativeShare plugin (native share sheet): nothing is shared, what would be is logged.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    readonly List<string> files = new List<string>();
    string subject = "";

    public NativeShare() { }

    public NativeShare AddFile(string filePath, string mime = null)
    {
        if (!string.IsNullOrEmpty(filePath)) files.Add(filePath);
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        this.subject = subject ?? "";
        return this;
    }

    public void Share() => Debug.Log("NativeShare.Share: subject \"" + subject + "\", files: " + string.Join(", ", files));
}
