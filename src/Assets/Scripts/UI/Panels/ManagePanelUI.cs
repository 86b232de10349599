// The manage window, where users are added, chosen and removed, and their logs cleared.
using System.IO;
using System.Linq;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using UnityEngine;
using UnityEngine.UI;

public class ManagePanelUI : ModePanel
{
    [Header("Manage UI Elements")]
    [SerializeField] private Dropdown userDropdown;
    [SerializeField] private InputField newUserInputField;
    [SerializeField] private Button addUserButton;
    [SerializeField] private Button deleteUserButton;
    [SerializeField] private Button clearLogsButton;
    [SerializeField] private Button backButton;

    private MenuManager menuManager;

    private void Awake()
    {
        userDropdown.onValueChanged.AddListener(UserSelected);
        addUserButton.onClick.AddListener(AddUserPressed);
        deleteUserButton.onClick.AddListener(DeleteUserPressed);
        clearLogsButton.onClick.AddListener(ClearLogsPressed);
        backButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    public override void FocusAcquired()
    {
        // The user list is rebuilt each time the window gains focus.
        RefreshUsers();
    }

    public override void FocusLost()
    {
    }

    // Each user keeps one data file beside the current user's
    private static string UsersDirectory => Path.GetDirectoryName(PlayerData.CurrentData.FilePath);

    private void RefreshUsers()
    {
        // Current data is saved before the folder is listed.
        PlayerData.Save();

        // Each .json file other than the global one becomes an entry: the name stored under
        // NameKey, or the file name without extension when none is stored, e.g. "alice.json" gives
        // "alice".
        var users = Directory.GetFiles(UsersDirectory, "*.json")
            .Where(file => file != PlayerData.GlobalData.FilePath)
            .Select(file => new UserData(Path.GetFileNameWithoutExtension(file), file).GetString(UserData.NameKey, Path.GetFileNameWithoutExtension(file)))
            .OrderBy(name => name)
            .ToList();
        // The current user is appended after sorting if not found, so IndexOf below finds it,
        // though it may sit out of order.
        if (!users.Contains(PlayerData.CurrentData.Name))
        {
            users.Add(PlayerData.CurrentData.Name);
        }

        userDropdown.ClearOptions();
        userDropdown.AddOptions(users);
        // SetValueWithoutNotify keeps UserSelected from firing and saving again.
        userDropdown.SetValueWithoutNotify(users.IndexOf(PlayerData.CurrentData.Name));
        userDropdown.RefreshShownValue();
    }

    private void UserSelected(int index)
    {
        // The selection works by the shown name text, not by file path.
        PlayerData.UserName = userDropdown.options[index].text;
        PlayerData.Save();
    }

    private void AddUserPressed()
    {
        if (string.IsNullOrWhiteSpace(newUserInputField.text))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Name", "You must enter a name for the new user.");
            return;
        }

        PlayerData.UserName = newUserInputField.text;
        PlayerData.Save();
        // The field is cleared only after a non-blank name has been applied and saved.
        newUserInputField.text = "";
        RefreshUsers();
    }

    private void DeleteUserPressed()
    {
        string userName = PlayerData.CurrentData.Name;
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Delete User", $"Are you sure you want to delete the data of user \"{userName}\"?",
            response =>
            {
                if (response != ModalDialog.Response.Yes) return;

                // The path is read before UserName is reset to "", and the file is deleted only
                // after that reset.
                string path = PlayerData.CurrentData.FilePath;
                PlayerData.UserName = "";
                File.Delete(path);
                RefreshUsers();
            });
    }

    private void ClearLogsPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Clear Logs", "Are you sure you want to clear all unsent logs?",
            response =>
            {
                // Logs are cleared only on Yes; any other answer does nothing.
                if (response == ModalDialog.Response.Yes) LogManager.ClearAllLogs();
            });
    }
}
