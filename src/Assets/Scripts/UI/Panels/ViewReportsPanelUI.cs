// The window that lists the current user's saved battery reports and shows the chosen one.
using System;
using System.IO;
using System.Linq;
using System.Text;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.Reports;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using UnityEngine;
using UnityEngine.UI;

public class ViewReportsPanelUI : ModePanel
{
    [Header("Report UI Elements")]
    [SerializeField] private Dropdown reportDropdown;
    [SerializeField] private Text reportText;
    [SerializeField] private Button backButton;

    private MenuManager menuManager;
    /// <summary>
    /// Starts empty rather than null, so it has a length before the first focus.
    /// </summary>
    private string[] reportFiles = new string[0];

    private void Awake()
    {
        reportDropdown.onValueChanged.AddListener(ShowReport);
        backButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    public override void FocusAcquired()
    {
        // Reports are saved where a report of the current user would be
        string folder = Path.GetDirectoryName(new ReportElement(PlayerData.UserName, "", DateTime.Now).FilePath);
        // The newest reports come first, by last write time; a missing folder gives an empty list.
        reportFiles = Directory.Exists(folder)
            ? Directory.GetFiles(folder, "*.json").OrderByDescending(File.GetLastWriteTimeUtc).ToArray()
            : new string[0];

        reportDropdown.ClearOptions();
        reportDropdown.AddOptions(reportFiles.Select(Path.GetFileNameWithoutExtension).ToList());
        // SetValueWithoutNotify does not fire ShowReport, so the first report is shown by the
        // explicit call below.
        reportDropdown.SetValueWithoutNotify(0);
        reportDropdown.RefreshShownValue();

        if (reportFiles.Length > 0)
        {
            ShowReport(0);
        }
        else
        {
            reportText.text = "No reports saved.";
        }
    }

    public override void FocusLost()
    {
    }

    private void ShowReport(int index)
    {
        // The whole file is read and parsed on each selection; it must hold Battery, User, Start
        // and a Variables object.
        JsonObject report = JsonReader.Parse(File.ReadAllText(reportFiles[index])).AsJsonObject;

        StringBuilder text = new StringBuilder();
        text.AppendLine($"{report["Battery"].AsString} - {report["User"].AsString}");
        text.AppendLine(report["Start"].AsString);
        foreach (var variable in report["Variables"].AsJsonObject)
        {
            // Each value is written as its JsonValue text.
            text.AppendLine($"{variable.Key}: {variable.Value}");
        }
        reportText.text = text.ToString();
    }
}
