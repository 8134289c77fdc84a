/*
 * Backs a message box. The constructor picks which buttons show and splits the message into the
 * text before, inside and after a bold run. A button press or window close stores a
 * MessageBoxResult and raises ClosingRequest, and the listener then reads Result. Every property
 * setter raises a change notification, so bound captions, text and button visibility update.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using OfflinePatcher.Model;

namespace OfflinePatcher.ViewModels;

public class MessageBoxWindowViewModel : ViewModelBase
{
    private bool cancelButtonIsVisible;
    private bool yesButtonIsVisible;
    private bool okButtonIsVisible;
    private string title;
    private string yesText = "Да";
    private string cancelText = "Отменить";

    private string beforeBoldContent;
    private string boldContent;
    private string afterBoldContent;

    public event EventHandler? ClosingRequest;

    public ICommand CloseWindowCommand { get; }

    public ICommand ButtonClickCommand { get; }

    public MessageBoxResult Result { get; private set; }

    public bool CancelButtonIsVisible
    {
        get => cancelButtonIsVisible;
        set => this.RaiseAndSetIfChanged(ref cancelButtonIsVisible, value);
    }
    public bool YesButtonIsVisible
    {
        get => yesButtonIsVisible;
        set => this.RaiseAndSetIfChanged(ref yesButtonIsVisible, value);
    }
    public bool OkButtonIsVisible
    {
        get => okButtonIsVisible;
        set => this.RaiseAndSetIfChanged(ref okButtonIsVisible, value);
    }
    public string Title
    {
        get => title;
        set => this.RaiseAndSetIfChanged(ref title, value);
    }
    public string YesText
    {
        get => yesText;
        set => this.RaiseAndSetIfChanged(ref yesText, value);
    }
    public string CancelText
    {
        get => cancelText;
        set => this.RaiseAndSetIfChanged(ref cancelText, value);
    }
    public string BeforeBoldContent 
    {
        get => beforeBoldContent; 
        set => this.RaiseAndSetIfChanged(ref beforeBoldContent, value);
    }
    public string BoldContent
    {
        get => boldContent; 
        set => this.RaiseAndSetIfChanged(ref boldContent, value);
    }
    public string AfterBoldContent
    {
        get => afterBoldContent; 
        set => this.RaiseAndSetIfChanged(ref afterBoldContent, value);
    }

    /// <summary>
    /// Leaves both commands null, so with this constructor the buttons have nothing to run.
    /// </summary>
    public MessageBoxWindowViewModel()
    { }

    public MessageBoxWindowViewModel(MessageBoxButtons buttons, string title, 
        string beforeBoldContent, string? boldContent = null, string? afterBoldContent = null)
    {
        CloseWindowCommand = ReactiveCommand.Create(Close);
        ButtonClickCommand = ReactiveCommand.Create<string>(ButtonClick);

        // YesCancel shows Yes and Cancel, Ok shows only OK, and any other value leaves all three
        // buttons hidden.
        YesButtonIsVisible = buttons == MessageBoxButtons.YesCancel;
        CancelButtonIsVisible = buttons == MessageBoxButtons.YesCancel;
        OkButtonIsVisible = buttons == MessageBoxButtons.Ok;
        Title = title;
        BeforeBoldContent = beforeBoldContent;
        BoldContent = boldContent;
        AfterBoldContent = afterBoldContent;
    }

    /// <summary>
    /// Replaces the default Yes and Cancel captions. Both setters notify, so calling this after the
    /// window is shown still updates the labels.
    /// </summary>
    public void SetYesCancelTitles(string yesText, string cancelText)
    {
        YesText = yesText;
        CancelText = cancelText;
    }

    private void ButtonClick(string buttonName)
    {
        // The command parameter must be the exact name of a MessageBoxResult member, such as
        // "Yes". Any other string makes Enum.Parse throw, and then no closing request is raised.
        Result = Enum.Parse<MessageBoxResult>(buttonName);
        ClosingRequest?.Invoke(this, null);
    }

    private void Close()
    {
        // Closing the window without pressing a button counts as Cancel.
        Result = MessageBoxResult.Cancel;
        ClosingRequest?.Invoke(this, null);
    }
}
