/*
 * Declares class SQL, which has only an empty public constructor.
 */
namespace H {
    public class SQL {
        public SQL() {
        }
    }
}
