; The predicates registered in VerficationConditionGenerator (object: Obj, num: Int, bool: Bool).
(declare-fun is_B (Obj) Bool)
(declare-fun map_B (Obj Bool) Bool)
(declare-fun is_N (Obj) Bool)
(declare-fun map_N (Obj Int) Bool)
(declare-fun is_L (Obj) Bool)
(declare-fun select_L (Obj Int Obj) Bool)
(declare-fun permutation (Obj Obj) Bool)
(declare-fun sorted (Obj) Bool)
(declare-fun sorted_partial (Obj Int Int) Bool)
(declare-fun le_L (Obj Int Int Obj) Bool)
(declare-fun ge_L (Obj Int Int Obj) Bool)

; The program variables that stand for a method's result and for an unset local.
(declare-const pv_result Obj)
(declare-const pv_undefined Obj)
