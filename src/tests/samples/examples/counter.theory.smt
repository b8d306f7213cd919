; every numeric object is a number
(assert (forall ((o Obj)) (=> (= (class o) class_numeric) (is_N o))))
