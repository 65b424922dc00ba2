/// <summary>
/// Rows loaded by ConfigsToData are keyed by id, and Process runs once after the whole table is
/// read.
/// </summary>
public abstract class BaseData {
    public string id;

    public virtual void Process() {} // При вызове данные должны быть полностью загружены. идеологически эта функция вычисляет производные поля \ вспомогательные значения \ navigation properties и тд
    public virtual void Check() {}   // Для Edit Mode. Сухая проверка заполнения полей.
    public virtual void Preload() {} // Загрузка таких вещей как тексты, динамические ссылки на ресурсы и тд
    public virtual void Release() {} // Дамп того, что предварительно заполнялось при вызове Preload.

    /// <summary>
    /// This overload is the strict check, so an empty path is not allowed.
    /// </summary>
    protected void CheckResourcePath(string path) {
        CheckResourcePath(path, false);
    }

    protected void CheckResourcePath(string path, bool allowEmpty) {
    }
}
