using System;

/// <summary>
/// One exam picture of the report as the server takes it: the PNG as base64 (empty in drafts), the
/// vet's annotation and the zone numbers as invariant-culture strings.
/// </summary>
[Serializable]
public class ExamShot
{
    public string data;
    public string annotation;
    public string zoneX1;
    public string zoneY1;
    public string zoneX2;
    public string zoneY2;
}
