namespace lanlaLia.ViewModel {
    // OSD LOCK
    public enum OSDLockStatusEnum {
        // 按下Lock OSD鍵前
        None = 0,
        // Lock OSD成功
        LockSuccess = 1,
        // Unlock OSD成功
        UnlockSuccess = 2,
        // Lock OSD失敗
        LockFailed = 3,
        // Unlock OSD失敗
        UnlockFailed = 4,
        // 不支持或未知錯誤
        NotSupport = 5,

    }
}
