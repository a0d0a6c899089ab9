/* A stand-in for Windows' user32.dll where there is no Windows (Mono loads it as libuser32.so): a table
   of windows whose messages run on their owners' threads, BUTTON and LISTBOX state, and no screen. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum
{
    GWL_STYLE = -16, GWLP_WNDPROC = -4, LB_ERR = -1, LBS_SORT = 2, VK_UP = 0x26, VK_DOWN = 0x28,
    WM_QUIT = 0x12, WM_KEYDOWN = 0x100, WM_LBUTTONDOWN = 0x201, BM_GETCHECK = 0xF0, BM_SETCHECK = 0xF1,
    LB_ADDSTRING = 0x180, LB_DELETESTRING = 0x182, LB_SETCURSEL = 0x186, LB_GETSEL = 0x187, LB_GETTEXT = 0x189,
    LB_GETTEXTLEN = 0x18A, LB_GETCOUNT = 0x18B, LB_GETITEMDATA = 0x199, LB_SETITEMDATA = 0x19A
};

#define WINDOW_PROC(Name) intptr_t Name(void *hWnd, unsigned Message, intptr_t wParam, intptr_t lParam)
typedef WINDOW_PROC((*WindowProc));
typedef struct { void *hWnd; unsigned Message; intptr_t wParam, lParam; } MSG;
typedef struct { char *Text; intptr_t Data, Selected; } Item;
typedef struct Window { struct Window *Next; intptr_t Style, Procedure, Check; pthread_t Owner; Item *Items; int Count; } Window;
/* A message sent to another thread's window: it waits on its sender's stack until its owner has run it. */
typedef struct Queued { struct Queued *Next; pthread_t Thread; MSG Msg; int Done; intptr_t Result; } Queued;

static pthread_mutex_t Lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t Changed = PTHREAD_COND_INITIALIZER;
static Window *Windows;
static Queued *Queue;
/* WM_QUIT, as on Windows, is a flag of the thread's queue that GetMessage returns when nothing is sent. */
static __thread int QuitPosted, ExitCode;

/* A handle is its window's address. The link to the window, or the table's end; the caller holds Lock. */
static Window **Find(void *hWnd)
{
    Window **Each = &Windows;
    while (*Each && *Each != hWnd)
        Each = &(*Each)->Next;
    return Each;
}

/* The link to the first message sent to the calling thread, or 0; the caller holds Lock. */
static Queued **Next(void)
{
    Queued **Each = &Queue;
    while (*Each && !pthread_equal((*Each)->Thread, pthread_self()))
        Each = &(*Each)->Next;
    return *Each ? Each : 0;
}

/* Reads GWL_STYLE or GWLP_WNDPROC and, unless Get, sets it. */
static intptr_t Long(void *hWnd, int Index, intptr_t New, int Get)
{
    pthread_mutex_lock(&Lock);
    Window *Found = *Find(hWnd);
    intptr_t *Value = !Found ? 0 : Index == GWL_STYLE ? &Found->Style : Index == GWLP_WNDPROC ? &Found->Procedure : 0;
    intptr_t Old = Value ? *Value : 0;
    if (Value && !Get)
        *Value = New;
    pthread_mutex_unlock(&Lock);
    return Old;
}

intptr_t GetWindowLongPtr(void *hWnd, int Index)
{
    return Long(hWnd, Index, 0, 1);
}

intptr_t SetWindowLongPtr(void *hWnd, int Index, intptr_t New)
{
    return Long(hWnd, Index, New, 0);
}

intptr_t CallWindowProc(intptr_t Procedure, void *hWnd, unsigned Message, intptr_t wParam, intptr_t lParam)
{
    return ((WindowProc)Procedure)(hWnd, Message, wParam, lParam);
}

static WINDOW_PROC(DefWindowProc)
{
    return 0;
}

static WINDOW_PROC(ButtonProcedure)
{
    /* Only check boxes and radio buttons have a check state. */
    int Type = GetWindowLongPtr(hWnd, GWL_STYLE) & 0xF, Checkable = (Type >= 2 && Type <= 6) || Type == 9;
    if (Message == BM_SETCHECK && Checkable)
        ((Window *)hWnd)->Check = wParam;
    return Message == BM_GETCHECK && Checkable ? ((Window *)hWnd)->Check : DefWindowProc(hWnd, Message, wParam, lParam);
}

/* Selects the item alone, or none for -1, which returns LB_ERR as on Windows. */
static intptr_t Select(Window *List, int Index)
{
    if (Index < -1 || Index >= List->Count)
        return LB_ERR;
    for (int i = 0; i < List->Count; i++)
        List->Items[i].Selected = i == Index;
    return Index;
}

static WINDOW_PROC(ListBoxProcedure)
{
    Window *List = hWnd;
    int Index = (int)wParam, Valid = Index >= 0 && Index < List->Count, Selected = -1, Y = (short)(lParam >> 16);
    Item *At = Valid ? &List->Items[Index] : 0;
    switch (Message)
    {
    case LB_ADDSTRING:
        Index = List->Count;
        if (GetWindowLongPtr(hWnd, GWL_STYLE) & LBS_SORT)
            for (Index = 0; Index < List->Count && strcasecmp(List->Items[Index].Text, (char *)lParam) <= 0; Index++);
        List->Items = realloc(List->Items, ++List->Count * sizeof(Item));
        memmove(&List->Items[Index + 1], &List->Items[Index], (List->Count - 1 - Index) * sizeof(Item));
        List->Items[Index] = (Item) { strdup((char *)lParam), 0, 0 };
        return Index;
    case LB_DELETESTRING:
        if (Valid)
        {
            free(At->Text);
            memmove(At, At + 1, (--List->Count - Index) * sizeof(Item));
        }
        return Valid ? List->Count : LB_ERR;
    case LB_GETCOUNT:
        return List->Count;
    case LB_GETTEXT:
        return Valid ? (intptr_t)strlen(strcpy((char *)lParam, At->Text)) : LB_ERR;
    case LB_GETTEXTLEN:
        return Valid ? (intptr_t)strlen(At->Text) : LB_ERR;
    case LB_GETITEMDATA:
        return Valid ? At->Data : LB_ERR;
    case LB_SETITEMDATA:
        return Valid ? (At->Data = lParam, 0) : LB_ERR;
    case LB_GETSEL:
        return Valid ? At->Selected : LB_ERR;
    case LB_SETCURSEL:
        return Select(List, Index);
    case WM_LBUTTONDOWN:
        /* Rows are 16 pixels high from y = 0. */
        return Y >= 0 ? Select(List, Y / 16), 0 : 0;
    case WM_KEYDOWN:
        for (int i = 0; i < List->Count; i++)
            Selected = List->Items[i].Selected ? i : Selected;
        Index = Selected < 0 ? 0 : Index == VK_DOWN ? Selected + 1 : Selected - 1;
        return (wParam == VK_UP || wParam == VK_DOWN) && Index >= 0 ? Select(List, Index), 0 : 0;
    }
    return DefWindowProc(hWnd, Message, wParam, lParam);
}

void *CreateWindowEx(unsigned ExStyle, const char *ClassName, const char *WindowName, unsigned Style, int X, int Y,
    int Width, int Height, void *Parent, void *Menu, void *Instance, void *Param)
{
    static const char *Classes[] = { "BUTTON", "STATIC", "EDIT", "LISTBOX" };
    static const WindowProc Procedures[] = { ButtonProcedure, DefWindowProc, DefWindowProc, ListBoxProcedure };
    for (int i = 0; i < 4; i++)
        if (!strcasecmp(ClassName, Classes[i]))
        {
            Window *New = malloc(sizeof *New);
            pthread_mutex_lock(&Lock);
            *New = (Window) { Windows, Style, (intptr_t)Procedures[i], 0, pthread_self() };
            Windows = New;
            pthread_mutex_unlock(&Lock);
            return New;
        }
    return 0;
}

int DestroyWindow(void *hWnd)
{
    pthread_mutex_lock(&Lock);
    Window **Link = Find(hWnd), *Gone = *Link;
    if (Gone)
    {
        *Link = Gone->Next;
        /* Senders still waiting on the window get 0. */
        for (Queued **Each = &Queue; *Each;)
            if ((*Each)->Msg.hWnd == hWnd)
                (*Each)->Done = 1, *Each = (*Each)->Next;
            else
                Each = &(*Each)->Next;
        pthread_cond_broadcast(&Changed);
        while (Gone->Count)
            free(Gone->Items[--Gone->Count].Text);
        free(Gone->Items);
        free(Gone);
    }
    pthread_mutex_unlock(&Lock);
    return Gone != 0;
}

intptr_t DispatchMessage(const MSG *Msg)
{
    intptr_t Procedure = Long(Msg->hWnd, GWLP_WNDPROC, 0, 1);
    return Procedure ? CallWindowProc(Procedure, Msg->hWnd, Msg->Message, Msg->wParam, Msg->lParam) : 0;
}

/* Makes no character messages: nothing here reads them. */
int TranslateMessage(const MSG *Msg)
{
    return 0;
}

WINDOW_PROC(SendMessage)
{
    Queued Sent = { 0, pthread_self(), { hWnd, Message, wParam, lParam } }, **End = &Queue;
    pthread_mutex_lock(&Lock);
    Window *Found = *Find(hWnd);
    int Other = Found && !pthread_equal(Found->Owner, Sent.Thread);
    if (Other)
    {
        while (*End)
            End = &(*End)->Next;
        *End = &Sent;
        Sent.Thread = Found->Owner;
        pthread_cond_broadcast(&Changed);
        while (!Sent.Done)
            pthread_cond_wait(&Changed, &Lock);
    }
    pthread_mutex_unlock(&Lock);
    return Other ? Sent.Result : DispatchMessage(&Sent.Msg);
}

void PostQuitMessage(int Code)
{
    QuitPosted = 1;
    ExitCode = Code;
}

/* Runs the messages sent to the calling thread until it has posted WM_QUIT, and returns that: 0. */
int GetMessage(MSG *Msg, void *hWnd, unsigned First, unsigned Last)
{
    pthread_mutex_lock(&Lock);
    for (Queued **Sent, *Taken; !QuitPosted; )
        if ((Sent = Next()) != 0)
        {
            Taken = *Sent;
            *Sent = Taken->Next;
            pthread_mutex_unlock(&Lock);
            Taken->Result = DispatchMessage(&Taken->Msg);
            pthread_mutex_lock(&Lock);
            Taken->Done = 1;
            pthread_cond_broadcast(&Changed);
        }
        else
            pthread_cond_wait(&Changed, &Lock);
    pthread_mutex_unlock(&Lock);
    QuitPosted = 0;
    *Msg = (MSG) { 0, WM_QUIT, ExitCode };
    return 0;
}
