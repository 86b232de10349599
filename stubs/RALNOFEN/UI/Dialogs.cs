// Working replacement of the RALNOFEN tools library: modal dialogs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.UI.Dialogs
{
    // One shared dialog: shows a title, a text and up to three buttons; a pressed button calls back with its Response.
    public class ModalDialog : MonoBehaviour
    {
        public enum Mode
        {
            OK,
            Ok,
            OK_ONLY,
            Info,
            Error,
            YesNo,
            Choice,
            Confirm,
            YesCancel,
            OKCancel,
            OkCancelMode
        }

        // The first button confirms, the second declines, the third is the custom middle choice.
        public enum Response
        {
            Button1 = 0,
            OK = 0,
            Yes = 0,
            YES = 0,
            Right = 0,
            Button2 = 1,
            No = 1,
            NO = 1,
            Cancel = 1,
            CANCEL = 1,
            Left = 1,
            Button3 = 2
        }

        private class Request
        {
            public string title;
            public string text;
            public string[] buttons;
            public Action<Response> callback;
            public Action<Response, string, bool> inputCallback;
            public string toggleText;
            public InputField.ContentType contentType;
            public bool toggleDefault;
        }

        [SerializeField] private Text titleText = null;
        [SerializeField] private Text bodyText = null;
        [SerializeField] private Button button1 = null;
        [SerializeField] private Button button2 = null;
        [SerializeField] private Button button3 = null;
        [SerializeField] private Text button1Text = null;
        [SerializeField] private Text button2Text = null;
        [SerializeField] private Text button3Text = null;
        [SerializeField] private InputField inputField = null;
        [SerializeField] private Toggle toggle = null;
        [SerializeField] private Text toggleText = null;

        private readonly Queue<Request> pending = new Queue<Request>();
        private Request current;

        public static ModalDialog Instance { get; private set; }

        public bool IsShowing
        {
            get { return current != null; }
        }

        public string Title
        {
            get { return current?.title; }
        }

        public string Text
        {
            get { return current?.text; }
        }

        public IReadOnlyList<string> ButtonTexts
        {
            get { return current?.buttons ?? new string[0]; }
        }

        public void Initialize()
        {
            Instance = this;
            Register(button1, Response.Button1);
            Register(button2, Response.Button2);
            Register(button3, Response.Button3);
            gameObject.SetActive(false);
        }

        private void Register(Button button, Response response)
        {
            if (button != null)
            {
                button.onClick.AddListener(() => Respond(response));
            }
        }

        public static void ShowSimpleModal(Mode mode, string title, string message, Action<Response> callback = null)
        {
            Show(new Request { title = title, text = message, buttons = ButtonsFor(mode), callback = callback });
        }

        public static void ShowCustomSimpleModal(string title, string text, string button1, string button2, string button3, Action<Response> callback)
        {
            Show(new Request { title = title, text = text, buttons = new[] { button1, button2, button3 }, callback = callback });
        }

        public static void ShowInputToggleModal(string title, string text, string toggleText, Action<Response, string, bool> callback, InputField.ContentType contentType, bool toggleDefault)
        {
            Show(new Request
            {
                title = title,
                text = text,
                buttons = new[] { "OK", "Cancel" },
                inputCallback = callback,
                toggleText = toggleText,
                contentType = contentType,
                toggleDefault = toggleDefault
            });
        }

        private static string[] ButtonsFor(Mode mode)
        {
            switch (mode)
            {
                case Mode.YesNo:
                case Mode.Choice:
                    return new[] { "Yes", "No" };
                case Mode.Confirm:
                    return new[] { "Confirm", "Cancel" };
                case Mode.YesCancel:
                    return new[] { "Yes", "Cancel" };
                case Mode.OKCancel:
                case Mode.OkCancelMode:
                    return new[] { "OK", "Cancel" };
                default:
                    return new[] { "OK" };
            }
        }

        private static void Show(Request request)
        {
            if (Instance == null)
            {
                new GameObject("ModalDialog").AddComponent<ModalDialog>().Initialize();
            }
            Instance.pending.Enqueue(request);
            if (Instance.current == null)
            {
                Instance.ShowNext();
            }
        }

        private void ShowNext()
        {
            if (pending.Count == 0)
            {
                current = null;
                gameObject.SetActive(false);
                return;
            }

            current = pending.Dequeue();
            SetText(titleText, current.title);
            SetText(bodyText, current.text);
            SetButton(button1, button1Text, 0);
            SetButton(button2, button2Text, 1);
            SetButton(button3, button3Text, 2);

            bool withInput = current.inputCallback != null;
            if (inputField != null)
            {
                inputField.gameObject.SetActive(withInput);
                inputField.contentType = current.contentType;
                inputField.text = "";
            }
            if (toggle != null)
            {
                toggle.gameObject.SetActive(withInput);
                toggle.isOn = current.toggleDefault;
            }
            SetText(toggleText, current.toggleText);

            gameObject.SetActive(true);
            transform.SetAsLastSibling();
        }

        private static void SetText(Text target, string value)
        {
            if (target != null)
            {
                target.text = value ?? "";
            }
        }

        private void SetButton(Button button, Text label, int index)
        {
            string text = index < current.buttons.Length ? current.buttons[index] : null;
            if (button != null)
            {
                button.gameObject.SetActive(!string.IsNullOrEmpty(text));
            }
            SetText(label, text);
        }

        // Presses a button of the dialog that is showing.
        public void Respond(Response response)
        {
            if (current == null)
            {
                return;
            }

            Request answered = current;
            string input = inputField != null ? inputField.text : "";
            bool toggled = toggle != null ? toggle.isOn : answered.toggleDefault;

            current = null;
            answered.callback?.Invoke(response);
            answered.inputCallback?.Invoke(response, input, toggled);

            if (current == null)
            {
                ShowNext();
            }
        }
    }

    // The shared list dialog: set up once, hidden until shown.
    public class ModalListDialog : MonoBehaviour
    {
        public static ModalListDialog Instance { get; private set; }

        public void Initialize()
        {
            Instance = this;
            gameObject.SetActive(false);
        }
    }
}
